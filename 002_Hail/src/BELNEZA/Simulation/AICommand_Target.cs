/*
 * Chooses the agent's target on each run. Self-centred attackers target themselves. Otherwise the
 * last target is kept if CheckToKeepTarget still accepts it, then the current target; failing
 * both, the closest target from the system is taken, with its distance less both radii. Horde
 * agents that scan the previous agent can back off, and a switch away from the last target sends
 * ATTACK_COMPLETE.
 */
using System;
using System.Collections.Generic;

namespace BELNEZA.Simulation{

    [AICommandsAttribute("TARG")]
    public class AICommand_Target: AICommandBase{

        public AICommand_Target(){
            Name = "TARG";
        }

        /// <summary>
        /// A target is kept only while it is active, ready, alive, not stealthed, targetable and
        /// within Range in grid units. The cached TargetDistance is checked first. Only if that
        /// passes is the edge distance recomputed (center distance minus both radii) and returned
        /// through dist.
        /// </summary>
        private bool CheckToKeepTarget(AIRegisters reg, string targetID, ref int dist){
            AIAgent target = AISystem.Instance.Agents[targetID];
            if(target.Registers.Active &&
               target.Registers.Ready &&
               target.Registers.RegisteredHealth > 0){
                if(target.Registers.Stealth == 1) return false;
                if(!AISystem.CanTarget(reg, target.Registers)) return false;
                int reqDist = AIMath.RangeToGrid(reg.Data.Range);

                int curDist = reg.TargetDistance;
                if(curDist <= reqDist){
                    curDist = AIMath.GridDistance(reg.PosX, reg.PosY, 0, target.Registers.PosX, target.Registers.PosY, 0);
                    curDist -= reg.GetRadius();
                    curDist -= target.Registers.GetRadius();
                    if(curDist <= reqDist){
                        dist = curDist;
                        return true;
                    }
                }
            }
            return false;
        }

        public override AIRegisters Execute (AIRegisters reg){
            string id = string.Empty;
            int dist = int.MaxValue;
            // A fresh list on every run, including the self-target return, so REG_DAMAGE starts
            // its secondary IDs empty after each TARG.
            reg.MultiTargetIDs = new List<string>();

            AIAgent agent = reg.GetAIAgent();

            // Spin attackers, and static attackers that strike from themselves, target their own
            // agent at distance 0.
            if(reg.Data.MoveType == AISystem.MOVETYPE_SPIN || (reg.Data.MoveType == AISystem.MOVETYPE_STATIC && reg.Data.AttackOriginOnSelf == 1)){
                reg.TargetID = reg.AgentID;
                reg.TargetDistance = 0;
                return reg;
            }

            //Keep Last Target
            if(!string.IsNullOrEmpty(reg.LastTargetID) && 
               AISystem.Instance.Agents.ContainsKey(reg.LastTargetID) &&
               CheckToKeepTarget(reg, reg.LastTargetID, ref dist)){
                
                // Keeping the last target returns early with Result 1; no other path here sets
                // Result.
                reg.TargetID = reg.LastTargetID;
                reg.TargetDistance = dist;
                reg.Result = 1;
                return reg;
            }

            //Keep Full Target
            if(!string.IsNullOrEmpty(reg.TargetID) && AISystem.Instance.Agents.ContainsKey(reg.TargetID)){
                // A still-valid current target only has its distance refreshed; an invalid one is
                // cleared before the new search.
                if(CheckToKeepTarget(reg, reg.TargetID, ref dist)){
                    reg.TargetDistance = dist;
                    return reg;
                }else{
                    reg.TargetID = string.Empty;
                    reg.TargetDistance = int.MaxValue;
                }
            }

            reg.TargetID = id = string.Empty;
            reg.TargetDistance = dist = int.MaxValue;

            AIRegisters target = AISystem.Instance.GetClosestTargetAndDistance(reg, out id, out dist);
            
            if(target != null){
                // The new target's distance is center to center minus both radii, the same edge
                // distance CheckToKeepTarget uses.
                reg.TargetID = target.AgentID;
                reg.TargetDistance = AIMath.GridDistance(reg.PosX, reg.PosY, 0, target.PosX, target.PosY, 0);
                reg.TargetDistance -= reg.GetRadius();
                reg.TargetDistance -= target.GetRadius();
            }

            //Target is being attacked / dead behaviour
            if(reg.Data.ScanPreviousHordeAgentAttack==1){
                // If the previous horde agent is in its attack frame, or it shares this target and
                // the target's health is 0 or below, this agent gets an interrupt of 1 and PC is
                // decremented; the newly chosen TargetID stays set.
                AIRegisters previousReg = AISystem.Instance.GetAgentRegFromID(reg.PreviousHordeAgentID);
                if(previousReg != null){
                    AIRegisters targReg = AISystem.Instance.FindRegisterByID(reg.TargetID);
                    if(targReg != null){
                        if(previousReg.AttackFrame || (previousReg.TargetID == reg.TargetID && targReg.RegisteredHealth <= 0)){
                            reg.AddInterrupt(1);
                            reg.PC--;
                            return reg;
                        }
                    }
                }
            }

            // ATTACK_COMPLETE fires only when a non-empty new target differs from a non-empty
            // LastTargetID; REG_DAMAGE updates LastTargetID, not this command.
            if(!string.IsNullOrEmpty(reg.TargetID) && !string.IsNullOrEmpty(reg.LastTargetID) && reg.LastTargetID != reg.TargetID){
                reg.SendEvent(AIEvent.AIEventTypes.ATTACK_COMPLETE);
            }

            return reg;
        }

        public string[] FilterTargetsInRange(AIRegisters source, List<AIRegisters> registers){
            List<string> output = new List<string>();

            for(int i=0; i<registers.Count; i++){
                int dist = AIMath.GridDistance(source.PosX, source.PosY, source.Size, registers[i].PosX, registers[i].PosY, registers[i].Size);

            }

            return output.ToArray();
        }
    }
}
