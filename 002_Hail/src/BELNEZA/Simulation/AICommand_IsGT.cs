/*
 * Replaces Result with AIRESULT_TRUE when it is strictly greater than the constant and with
 * AIRESULT_FALSE otherwise; with constant 3, a Result of 4 gives true and a Result of 3 gives
 * false.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("ISGT", AICommandCategory.PARAMETER)]
    public class AICommand_IsGT : AICommandBase
    {
        private int _i;

        public AICommand_IsGT(int i)
        {
            _i = i;
            Name = "ISGT - " + _i;
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            if (reg.Result > _i)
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
