/*
 * Turns an agent's attack into damage commands queued on the AI system. Execute first picks a main
 * target and builds its order through CreateDamageOrder. That method predicts the hit point and
 * also updates the attacker's Combo, LastTargetID and sometimes TargetDistance. Execute then may
 * queue a separate knockback-only order and gathers secondary targets by splash, nearest-target or
 * field-of-view rules, using InEffectiveRange and InFOV. It queues either one order per target or
 * one order that lists the secondary IDs. Last, it sends the attack event and resets the
 * attacker's timer and movement.
 */
using System;
using System.Collections.Generic;

namespace BELNEZA.Simulation{
    [AICommandsAttribute("REG_DAMAGE")]
    public class AICommand_RegisterDamage: AICommandBase{

        /// <summary>
        /// Passed unchanged into every AIConfig_Damage this command builds.
        /// </summary>
        private int _i;
        public AICommand_RegisterDamage(int i){
            Name = "REG_DAMAGE";
            _i = i;
        }

        /// <summary>
        /// Scratch list of secondary targets, reused by every Execute on this instance and cleared
        /// before each target search.
        /// </summary>
        List<AIRegisters> targets = new List<AIRegisters>();

        public override AIRegisters Execute (AIRegisters reg){
            // Inactive agents come back unchanged: no orders, no events and no register resets.
            if(!reg.Active) return reg;
            AIRegisters targetRegister = null;
            // Self-origin and spin attacks hit around the attacker, so its own registers become
            // the main target; otherwise TargetID must still name an agent in Agents.
            if(reg.Data.AttackOriginOnSelf==1 || reg.Data.MoveType == AISystem.MOVETYPE_SPIN){
                targetRegister = reg;
            }else if(AISystem.Instance.Agents.ContainsKey(reg.TargetID)){
                targetRegister = AISystem.Instance.Agents[reg.TargetID].Registers;
            }

            // With no main target nothing is queued, and the attack delays, timer and movement are
            // left untouched.
            if(targetRegister == null) return reg;

            // Each CreateDamageOrder call updates Combo against LastTargetID, so every later call
            // in this Execute (knockback, secondaries) raises Combo again; e.g. a fresh target
            // with two separate secondary orders ends at Combo 2.
            AIDamageOrder order = CreateDamageOrder(reg, targetRegister);

            // With SeparateKnockback above 0 the main order carries no knockback. For a moving
            // target (MoveType above 0) a second order with both damage values zeroed is queued
            // SeparateKnockback ticks later, e.g. Tick 40 with SeparateKnockback 5 becomes 45.
            if(reg.Data.SeparateKnockback>0){
                order.SourceConfig.KnockbackConfig = null;
                if(targetRegister.Data.MoveType>0){
                    AIDamageOrder knockbackOrder = CreateDamageOrder(reg, targetRegister);
                    knockbackOrder.DamageConfig.Damage = 0;
                    knockbackOrder.DamageConfig.TowerDamage = 0;
                    knockbackOrder.Tick += reg.Data.SeparateKnockback;

                    DamageAISystemCommand knockbackCommand = new DamageAISystemCommand(knockbackOrder, AISystem.Instance.TotalTicks, AISystem.Instance);
                    AISystem.Instance.AddAISystemCommand(knockbackCommand);
                }
            }

            reg.AttackStartDelay = 0;
            reg.AttackEndDelay = 0;

            targets.Clear();

            // TargetCount 0 splashes every agent in effective range: TargetFriendly 2 checks both
            // teams, 1 the attacker's own team, anything else the opposing team. The main target
            // stays in targets here if it is in range. TargetCount 1 skips both branches and
            // leaves targets empty, so only the main order is queued.
            if(reg.Data.TargetCount == 0){
                //splash all in range
                List<AIRegisters> checkRegisters = null;
                if(reg.Data.TargetFriendly == 2){
                    checkRegisters = new List<AIRegisters>();
                    checkRegisters.AddRange(AISystem.Instance.GetAllRegistersByTeam(0));
                    checkRegisters.AddRange(AISystem.Instance.GetAllRegistersByTeam(1));
                }else if(reg.Data.TargetFriendly == 1){
                    checkRegisters = AISystem.Instance.GetAllRegistersByTeam(AISystem.SlotToTeam(reg.Slot));
                }else{
                    checkRegisters = AISystem.Instance.GetAllRegistersByTeam(AISystem.SlotToTeam(1 - reg.Slot));
                }

                for(int i=0; i<checkRegisters.Count; i++){
                    AIRegisters r = checkRegisters[i];
                    if(InEffectiveRange(reg, r)){
                        AddRegisterToLists(r, targets, reg.MultiTargetIDs);
                    }
                }
            }else if(reg.Data.TargetCount > 1){
                //multi target
                AddRegisterToLists(targetRegister, targets, reg.MultiTargetIDs);
                // DamageFieldOfView 0 asks for the closest target TargetCount − 1 times and keeps
                // each result that is not the main target and is in range; AddRegisterToLists
                // drops repeats.
                if(reg.Data.DamageFieldOfView == 0){
                    for(int i=0; i<reg.Data.TargetCount - 1; i++){
                        string targetID = string.Empty;
                        int targetDist = int.MaxValue;
                        AIRegisters target = AISystem.Instance.GetClosestTargetAndDistance(reg, out targetID, out targetDist);
                        if(target != null && target.AgentID != targetRegister.AgentID && InEffectiveRange(reg, target)){
                            AddRegisterToLists(target, targets, reg.MultiTargetIDs);
                        }
                    }
                }else{
                    // Field-of-view mode scans only the opposing team and keeps agents that are in
                    // range and within DamageFieldOfView degrees of the line to the main target.
                    List<AIRegisters> registers = AISystem.Instance.GetAllRegistersByTeam(AISystem.SlotToTeam(1 - reg.Slot));
                    for(int i=0; i<registers.Count; i++){
                        if(registers[i] == targetRegister) continue;

                        if(InEffectiveRange(reg, registers[i]) && InFOV(reg, targetRegister, registers[i])){
                            AddRegisterToLists(registers[i], targets, reg.MultiTargetIDs);
                            // targets still holds the main target, so the loop stops after
                            // TargetCount − 1 secondaries: with TargetCount 3 it stops once two
                            // other agents are in.
                            if(targets.Count>=reg.Data.TargetCount) break;
                        }
                    }
                }
                // Drops the main target and its ID, leaving only secondaries, because the main
                // order already covers that target.
                RemoveRegisterFromLists(targetRegister, targets, reg.MultiTargetIDs);
            }

            // SeparateDamageOrders 1 gives each entry in targets its own order, with its own
            // prediction and splash point; otherwise the single main order carries the IDs.
            if(reg.Data.SeparateDamageOrders==1){
                for(int i=0; i<targets.Count; i++){
                    AIDamageOrder o = CreateDamageOrder(reg, targets[i]);
                    // With DivideDamageForTargets every order from this attack, main and
                    // secondary, has its TargetCount raised by the same amount, the number of
                    // entries in targets.
                    if(reg.Data.DivideDamageForTargets==1){
                        o.TargetCount += targets.Count;
                    }
                    DamageAISystemCommand c = new DamageAISystemCommand(o, AISystem.Instance.TotalTicks, AISystem.Instance);
                    AISystem.Instance.AddAISystemCommand(c);
                }

                if(reg.Data.DivideDamageForTargets==1){
                    order.TargetCount += targets.Count;
                }

                DamageAISystemCommand command = new DamageAISystemCommand(order, AISystem.Instance.TotalTicks, AISystem.Instance);
                AISystem.Instance.AddAISystemCommand(command);
            }else{
                // The IDs come from reg.MultiTargetIDs, which this command appends to and never
                // clears; the TARG command replaces it with a new list.
                order.SecondaryTargetIDs.Clear();
                order.SecondaryTargetIDs.AddRange(reg.MultiTargetIDs);

                if(reg.Data.DivideDamageForTargets==1){
                    order.TargetCount += order.SecondaryTargetIDs.Count;
                }

                DamageAISystemCommand command = new DamageAISystemCommand(order, AISystem.Instance.TotalTicks, AISystem.Instance);
                AISystem.Instance.AddAISystemCommand(command);
            }

            // A charged attack reports CHARGE_HIT instead of ATTACK.
            if(reg.Charge == 1){
                reg.SendEvent(AIEvent.AIEventTypes.CHARGE_HIT);
            }else{
                reg.SendEvent(AIEvent.AIEventTypes.ATTACK);
            }
            // Attacking switches an idle agent to aggro.
            if(reg.AIState == AISystem.AISTATE_IDLE) reg.SetAIState(AISystem.AISTATE_AGGRO);

            // These resets run after every attack that found a main target; DieOnAttack only marks
            // the attacker untargettable here.
            reg.Timer = 0;
            reg.MoveX = 0;
            reg.MoveY = 0;
            if(reg.Data.DieOnAttack==1) reg.Untargettable = true;

            // TARG reads this flag on the next horde agent when ScanPreviousHordeAgentAttack is 1,
            // making that agent hold off.
            reg.AttackFrame = true;

            return reg;
        }

        /// <summary>
        /// Keeps the register list and the ID list in step; only the register list is checked for
        /// duplicates.
        /// </summary>
        public void AddRegisterToLists(AIRegisters reg, List<AIRegisters> registers, List<string> ids){
            if(registers.Contains(reg)) return;
            registers.Add(reg);
            ids.Add(reg.AgentID);
        }

        /// <summary>
        /// Removes the register and the first matching AgentID, but only when the register was in
        /// the list.
        /// </summary>
        public void RemoveRegisterFromLists(AIRegisters reg, List<AIRegisters> registers, List<string> ids){
            if(!registers.Contains(reg)) return;
            registers.Remove(reg);
            ids.Remove(reg.AgentID);
        }

        /// <summary>
        /// Builds one damage order from reg toward target. It always updates Combo and LastTargetID
        /// on reg and updates TargetDistance in the DistanceYOnly and SpawnFromBase cases. The
        /// DAMAGE_ORDER event is sent before the projectile destination and the static-target
        /// splash point are filled in.
        /// </summary>
        public AIDamageOrder CreateDamageOrder(AIRegisters reg, AIRegisters target){
            AIRegisters predictionRegisters = reg;

            // Attacks with Range above 1 fix the projectile's destination at the predicted point.
            bool doStaticPosition = reg.Data.Range>1;
            // attackDelay is the start wait in ticks divided by program speed. A charged attack
            // uses 1 instead, and MoveType 3 adds SpellTime converted from milliseconds to ticks.
            int attackDelay = AIMath.IntDivide(reg.Data.GetAttackStartWaitTicks(), reg.GetProgramSpeed());
            if(reg.Charge == 1) attackDelay = 1;
            if(reg.Data.MoveType == 3) attackDelay += AIMath.MilisecondsToTicks(reg.Data.SpellTime);

            int calcTargetX = 0;
            int calcTargetY = 0;
            int afterDelay = 0;

            // Produces the flight time in afterDelay and the aim point from the target's position
            // and MoveX/MoveY after attackDelay; both feed the order and the splash position.
            AIMath.PredictProjectileTargetCoordinate(
                reg.PosX,
                reg.PosY,
                target.PosX,
                target.PosY,
                target.MoveX,
                target.MoveY,
                attackDelay,
                reg.Data.ProjectileSpeed,
                out afterDelay,
                out calcTargetX,
                out calcTargetY);

            // DistanceYOnly replaces the flight time with one over the distance from a point that
            // takes the target's own X and a Y of 0 for team 0 or 32000 otherwise.
            if(reg.Data.DistanceYOnly == 1){
                int team = AISystem.SlotToTeam(reg.Slot);
                reg.TargetDistance = AIMath.GridDistance(target.PosX, team == 0 ? 0 : 32000, 0, target.PosX, target.PosY, 0);
                afterDelay = AIMath.GetDistanceProjectileDelay(reg.TargetDistance, reg.Data.ProjectileSpeed);
            }else if(reg.Data.SpawnFromBase == 1){
                foreach(KeyValuePair<String, AIAgent> agent in AISystem.Instance.Agents){
                    if(agent.Value.Registers.Objective == AIData.OBJECTIVE_SPAWNER && reg.Slot == agent.Value.Registers.Slot){
                        predictionRegisters = agent.Value.Registers;
                        break;
                    }
                }

                reg.TargetDistance = AIMath.GridDistance(predictionRegisters.PosX, predictionRegisters.PosY, 0, target.PosX, target.PosY, 0);
                afterDelay = reg.Charge == 1 ? 0 : AIMath.GetDistanceProjectileDelay(reg.TargetDistance, reg.Data.ProjectileSpeed);
            }

            // Combo counts consecutive orders for the same TargetID and restarts at 0 when
            // TargetID changes.
            if(reg.TargetID != reg.LastTargetID){
                reg.Combo = 0;
            }else{
                reg.Combo++;
            }
            reg.LastTargetID = reg.TargetID;

            AIConfig_Damage config = new AIConfig_Damage(reg, target, _i);
            AIDamageOrder o = new AIDamageOrder(reg, target, config, attackDelay, afterDelay);

            o.DamageConfig.SetSplashPosition(calcTargetX, calcTargetY);

            reg.SendEvent(AIEvent.AIEventTypes.DAMAGE_ORDER, o);

            if(doStaticPosition){
                o.ProjectileDestinationX = calcTargetX;
                o.ProjectileDestinationY = calcTargetY;
            }

            // For a static target with a splash size, the splash point moves to where the line
            // from the attacker to the aim point meets the target's radius.
            if(target.Data.MoveType == AISystem.MOVETYPE_STATIC && o.DamageConfig.SizeDiameter>0){
                int interX, interY;
                AIMath.GetProjectileRadiusIntersect(reg.PosX, reg.PosY, calcTargetX, calcTargetY, target.Size, out interX, out interY);
                o.DamageConfig.SetSplashPosition(interX, interY);
            }

            return o;
        }

        /// <summary>
        /// True only when CanTarget allows the pair and the size-aware distance is at most the
        /// effective damage range in grid units; equal distances count as in range.
        /// </summary>
        public bool InEffectiveRange(AIRegisters source, AIRegisters target){
            if(!AISystem.CanTarget(source, target)) return false;
            int reqDist = int.MaxValue;
            // A null target is replaced by the closest target, whose distance is reduced by both
            // radii; with no closest target the result is false.
            if(target == null){
                string id = string.Empty;
                target = AISystem.Instance.GetClosestTargetAndDistance(source, out id, out reqDist);
                if(target == null) return false;
                reqDist -= target.GetRadius();
                reqDist -= source.GetRadius();
            }else{
                reqDist = AIMath.GridDistance(source.PosX, source.PosY, source.Size, target.PosX, target.PosY, target.Size);
            }

            int maxDist = source.GetEffectiveDamageRange();
            maxDist = AIMath.RangeToGrid(maxDist);

            return reqDist <= maxDist;
        }

        /// <summary>
        /// Compares the dot of two unit vectors against the cosine of the field of view's angle,
        /// rounded to the fixed-point step. No cosine of a whole degree lies near a rounding
        /// boundary, so every peer gets the same bits.
        /// </summary>
        public bool InFOV(AIRegisters source, AIRegisters mainTarget, AIRegisters check){
            FIntVector2 look;
            look.X = (FInt)(mainTarget.PosX - source.PosX);
            look.Y = (FInt)(mainTarget.PosY - source.PosY);
            look.Normalize();

            FIntVector2 toCheck;
            toCheck.X = (FInt)(check.PosX - source.PosX);
            toCheck.Y = (FInt)(check.PosY - source.PosY);
            toCheck.Normalize();

            FInt dot = FIntVector2.Dot(toCheck, look);
            // Degrees are converted to radians first; e.g. a field of view of 60 gives 0.5, so
            // only agents within 60° of the line to the main target pass.
            FInt degreesDot = FInt.Create(System.Math.Cos(System.Math.PI * (int)source.Data.DamageFieldOfView / 180));

            return (dot.RawValue >= degreesDot.RawValue);
        }



    }
}
