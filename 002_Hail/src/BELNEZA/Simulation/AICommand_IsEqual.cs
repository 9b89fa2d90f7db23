/*
 * Replaces Result with a truth value: AIRESULT_TRUE when it equals the constant given at
 * construction, else AIRESULT_FALSE. The old value is overwritten, so it must be loaded again
 * before another comparison.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("ISEQUAL", AICommandCategory.PARAMETER)]
    public class AICommand_IsEqual : AICommandBase
    {
        private int _i;
        public AICommand_IsEqual(int i, string label = "")
        {
            _i = i;
            Name = "ISEQUAL " + _i;
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            if (reg.Result == _i)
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
