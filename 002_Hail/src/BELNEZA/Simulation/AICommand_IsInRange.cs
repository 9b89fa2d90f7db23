/*
 * Tests whether the agent's stored TargetDistance, as set by GETOBJ, lies within a range converted
 * to grid units by AIMath.RangeToGrid. Result starts as false and stays false when there is no
 * target ID or the target is no longer found. The distance itself is not recomputed here.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("INRANGE", StatTypes.ATTACK_RANGE)]
    public class AICommand_IsInRange : AICommandBase
    {
        private int _i;

        public AICommand_IsInRange(int i)
        {
            _i = i;
            Name = "INRANGE - " + _i;
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.Result = (int)AIResult.AIRESULT_FALSE;
            if (!string.IsNullOrEmpty(reg.TargetID))
            {
                var targetReg = AISystem.Instance.GetAgentRegFromID(reg.TargetID);
                if (targetReg == null)
                    return reg;

                int range = AIMath.RangeToGrid(_i);
                int distance = reg.TargetDistance;
                // A distance equal to the range counts as in range.
                if (distance <= range)
                {
                    reg.Result = (int)AIResult.AIRESULT_TRUE;
                }
            }
            return reg;
        }
    }
}
