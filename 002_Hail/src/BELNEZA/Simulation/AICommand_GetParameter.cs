/*
 * Loads the constant given at construction into Result; a command built with 5 sets Result to 5,
 * ready for a following ISEQUAL or ISGT.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("GETPARAM")]
    public class AICommand_GetParameter : AICommandBase
    {
        private int _index;
        public AICommand_GetParameter(int index)
        {
            _index = index;
            Name = "GETPARAM -" + _index;
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.Result = _index;
            return reg;
        }
    }
}
