/*
 * Damages the agents this agent currently overlaps, each at most once until CLEAR_SPLASH_TARG, by
 * queuing one damage command per new hit on the AI system. Result becomes 1 when an overlapping
 * agent with move type 0 was met; such agents are never recorded or damaged.
 */
using System;
using System.Linq;
using UnityEngine;

using BELNEZA;
using Keystone;
using FixedPoint;

namespace BELNEZA.Simulation
{
    [AICommands("DMG_MOVE")]
    public class AICommand_DamageMove : AICommandBase
    {
        public AICommand_DamageMove()
        {
            Name = "DMG_MOVE";
        }
        public override AIRegisters Execute(AIRegisters reg)
        {
			bool skipDamage = false;
			// Snapshot of the overlap IDs, so they can be read by index inside the loop.
			var overlapList = reg.OverlapIDs.ToList();
			for (int i = 0; i < reg.OverlapIDs.Count; i++)
            {
				if(reg.DamageOverlapIDs.Contains(overlapList[i]))
					continue;
                var oReg = AISystem.Instance.GetAgentRegFromID(overlapList[i]);
                if (oReg == null)
                    continue;
                // An agent in the same slot is skipped unless the agent's data allows friendly
                // targets.
                if (oReg.Slot == reg.Slot && reg.Data.TargetFriendly == 0)
                    continue;
				
				if(oReg.Data.MoveType == 0)
				{
					skipDamage = true;
					continue;
				}
                else
                {
                    // The ID is recorded before the damage is queued, so later runs skip this
                    // agent.
                    reg.DamageOverlapIDs.Add(overlapList[i]);
                }
                var config = new AIConfig_Damage(reg, oReg, reg.ProgramIndex);
				var order = new AIDamageOrder(reg, oReg, config, 1, 0, false, 0);
                var damageCommand = new DamageAISystemCommand(order, AISystem.Instance.TotalTicks, AISystem.Instance);
                AISystem.Instance.AddAISystemCommand(damageCommand);
            }   
			reg.Result = skipDamage ? 1 : 0;
            return reg;
        }
    }
}
