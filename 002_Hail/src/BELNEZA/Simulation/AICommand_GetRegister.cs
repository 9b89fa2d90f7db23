/*
 * Copies into Result the register chosen by the index given at construction. The index is cast to
 * AIRegisterTypes and read through GetValue, so later tests and jumps can use it.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("GETREGVAL")]
    public class AICommand_GetRegister : AICommandBase
    {
        private int _index;

        public AICommand_GetRegister(int index)
        {
            _index = index;
            Name = "GETREGVAL - " + _index;
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.Result = reg.GetValue((AIRegisters.AIRegisterTypes)_index);
            return reg;
        }
    }
}
