/*
 * Replaces Result with AIRESULT_TRUE when it is strictly less than the constant and with
 * AIRESULT_FALSE otherwise. With constant 3, a Result of 2 gives true and a Result of 3 gives
 * false; the old value is lost.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("ISLT", AICommandCategory.PARAMETER)]
    public class AICommand_IsLT : AICommandBase
    {
        private int _i;
        public AICommand_IsLT(int i, string label = "")
        {
            _i = i;
            Name = "ISLT - " + _i;
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            if (reg.Result < _i)
            {
                reg.Result = (int)AIResult.AIRESULT_TRUE;
            }
            else
            {
                reg.Result = (int)AIResult.AIRESULT_FALSE;
            }
            return reg;
        }
    }
}
