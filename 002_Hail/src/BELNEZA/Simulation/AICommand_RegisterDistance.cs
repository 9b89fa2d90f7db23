/*
 * Recomputes reg.TargetDistance as a grid distance with both sizes passed as 0. The distance runs
 * from the attacker to its target, or to itself for self-origin and spin attacks; with
 * SpawnFromBase it starts from the first spawner agent in the attacker's slot. When no target
 * resolves, the register comes back unchanged. Unlike REG_DAMAGE, it does not check Active.
 */
using System;

namespace BELNEZA.Simulation{
    [AICommandsAttribute("REG_DISTANCE")]
    public class AICommand_RegisterDistance: AICommandBase{
        public AICommand_RegisterDistance(){
            Name = "REG_DISTANCE";
        }

        public override AIRegisters Execute (AIRegisters reg){

            AIRegisters targetRegister = null;
            if(reg.Data.AttackOriginOnSelf==1 || reg.Data.MoveType == AISystem.MOVETYPE_SPIN){
                targetRegister = reg;
            }else if(AISystem.Instance.Agents.ContainsKey(reg.TargetID)){
                targetRegister = AISystem.Instance.Agents[reg.TargetID].Registers;
            }
            if(targetRegister == null) return reg;
            int originX = reg.PosX;
            int originY = reg.PosY;

            if(reg.Data.SpawnFromBase==1){
                foreach(System.Collections.Generic.KeyValuePair<String, AIAgent> agent in AISystem.Instance.Agents){
                    if(agent.Value.Registers.Objective == AIData.OBJECTIVE_SPAWNER && reg.Slot == agent.Value.Registers.Slot){
                        originX = agent.Value.Registers.PosX;
                        originY = agent.Value.Registers.PosY;
                        break;
                    }
                }
            }

            reg.TargetDistance = AIMath.GridDistance(originX, originY, 0, targetRegister.PosX, targetRegister.PosY, 0);
            return reg;
        }
    }
}
