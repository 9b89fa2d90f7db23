/*
 * Inverse of ISEQUAL: Result becomes AIRESULT_FALSE when it equals the constant given at
 * construction and AIRESULT_TRUE otherwise, so constant 2 turns 2 into false and 5 into true.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("NOTEQUAL", AICommandCategory.PARAMETER)]
    public class AICommand_NotEqual : AICommandBase
    {
        private int _i;

        public AICommand_NotEqual(int i)
        {
            _i = i;
            Name = "NOTEQUAL " + _i;
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            if (reg.Result == _i)
            {
                reg.Result = (int)AIResult.AIRESULT_FALSE;
            }
            else
            {
                reg.Result = (int)AIResult.AIRESULT_TRUE;
            }
            return reg;
        }
    }
}
