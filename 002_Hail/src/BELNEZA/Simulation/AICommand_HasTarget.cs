/*
 * Sets Result to AIRESULT_TRUE when the AI system reports the agent's TargetID as a valid agent ID
 * and to AIRESULT_FALSE otherwise, for a following conditional jump.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("HAS_TARG")]
    public class AICommand_HasTarget : AICommandBase
    {
        public AICommand_HasTarget()
        {
            Name = "HAS_TARG";
        }

        public override AIRegisters Execute(AIRegisters reg)
        {
            reg.Result = AISystem.Instance.IsValidAgentID(reg.TargetID)? (int)AIResult.AIRESULT_TRUE : (int)AIResult.AIRESULT_FALSE;
            return reg;
        }
    }
}
