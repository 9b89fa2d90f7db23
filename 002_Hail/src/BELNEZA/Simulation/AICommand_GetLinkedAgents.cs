/*
 * Writes to Result the share of linked agents that still exist and are not yet killed, computed
 * with AIMath.IntDivide from the live count and the list length. Result is left unchanged when the
 * list is null.
 */
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("GET_LINKED", AICommandCategory.PROGRAM)]
    public class AICommand_GetLinkedAgents : AICommandBase
    {
        public AICommand_GetLinkedAgents()
        {
            Name = "GET_LINKED";
        }

        public override AIRegisters Execute(AIRegisters reg)
        {
            if (reg.LinkedAgentIDs != null)
            {
                var maxCount = reg.LinkedAgentIDs.Count;
                var curCount = 0;
                var totalTicks = AISystem.Instance.TotalTicks;
                for (int i = 0; i < reg.LinkedAgentIDs.Count; i++)
                {
                    var lReg = AISystem.Instance.GetAgentRegFromID(reg.LinkedAgentIDs[i]);
                    if (lReg != null)
                    {
                        // An agent counts as alive when KillFrame is 0 or lies after the current
                        // tick; for example, KillFrame 120 at tick 100 still counts.
                        if (lReg.KillFrame == 0 || lReg.KillFrame > totalTicks)
                        {
                            curCount++;
                        }
                    }
                }
                reg.Result = AIMath.IntDivide(curCount, maxCount);

            }
            return reg;
        }
    }
}
