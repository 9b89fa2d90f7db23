/*
 * Represents one pending hit from a source agent on a target, built at attack time with snapshots
 * of both agents and the tick at which the damage lands. RegisterDamage books the expected damage
 * against each target's registered health ahead of time, and RevertDamage books the negative
 * amount to undo it. ApplyDamage does the real health change at the landing tick, then handles
 * splash, spawned units, the splash indicator event and the transform hand-off. The Adjust methods
 * shift Tick when boost, slow or stun changes the attacker's timing. Agents are looked up by ID
 * through the shared AISystem.Instance on every access, so a lookup can return null once an agent
 * is gone.
 */
using System; 
using System.Collections.Generic;
using Newtonsoft.Json; 

namespace BELNEZA.Simulation
{
    /// <summary>
    /// An order to damage an agent.
    /// </summary>
    [Serializable] 
    public class AIDamageOrder
    {
        //Extra ticks added to the projectile travel time.
        private const int PROJECTILE_BUFFER = 1;
        //Projectile ticks below this number are raised to it.
        private const int PROJECTILE_THRESHOLD = 5;

        /// <summary>
        /// The ID of the Agent that's being attacked.
        /// </summary>
        public string TargetID;
        /// <summary>
        /// The ID of the Agent that's attacking.
        /// </summary>
        public string SourceID;
        /// <summary>
        /// The tick at which the damage takes place.
        /// </summary>
        public int Tick;
        /// <summary>
        /// Ticks from creation until the attack lands; the constructor adds it to ProjectileTick
        /// and CreatedTick to get Tick.
        /// </summary>
        public int AttackSpeedTick;
        /// <summary>
        /// Projectile travel time in ticks; it stays 0 unless the source's ProjectileSpeed is
        /// positive at construction, and then it is at least PROJECTILE_THRESHOLD.
        /// </summary>
        public int ProjectileTick;
        /// <summary>
        /// The constructor and GetEffectiveDamageForTarget write into this config, so its Damage,
        /// TowerDamage and SizeDiameter can differ from the values the caller passed in.
        /// </summary>
        public AIConfig_Damage DamageConfig;
        public bool CanHitSelf;
        public bool WasExecuted = false;
        public bool ForceRemove = false;

        /// <summary>
        /// Read once at construction from the target's ImmuneCount and passed to every register and
        /// apply call, including secondary and splash targets, so immunity gained or lost later
        /// does not change it.
        /// </summary>
        public bool TargetIsImmune = false;
        /// <summary>
        /// When positive, it replaces the whole damage calculation in GetEffectiveDamageForTarget.
        /// </summary>
        public int OverrideDamage = 0;
        //A list of targets that additionally received the damage from Splash.
        //Primarily used to interact w/ ProjectileArc view.
        public List<string> SplashTargetIDs = new List<string>();
        /// <summary>
        /// These agents go through the same register, apply and revert steps as the main target,
        /// each resolved by ID at call time; an ID that no longer resolves is skipped by the null
        /// checks.
        /// </summary>
        public List<string> SecondaryTargetIDs = new List<string>();
        /// <summary>
        /// Gates the SPLASH_INDICATOR event posted at the end of ApplyDamage.
        /// </summary>
        public bool ShowSplash = true;
        /// <summary>
        /// The target's position when the order was built; nothing in this class updates it later.
        /// </summary>
        public int ProjectileDestinationX;
        public int ProjectileDestinationY;
        /// <summary>
        /// Set by ApplyDamage and RevertDamage respectively; RegisterDamage sets neither flag.
        /// </summary>
        public bool DamageOrderApplied;
        public bool DamageOrderReverted;

        /// <summary>
        /// Built in the constructor from the source's first transformation ID;
        /// ApplyTransformToAgent adds affected registers to it and ApplyDamage passes it to
        /// AISystem.
        /// </summary>
        public AIConfig_Transform TransformConfig;


        /// <summary>
        /// Snapshots taken at construction, so team, targeting and knockback settings stay
        /// available after the source's or target's ID stops resolving.
        /// </summary>
        public AIRegConfig SourceConfig;
        public AIRegConfig TargetConfig;

        /// <summary>
        /// Unit IDs to spawn at the splash position when damage is applied; it stays null unless
        /// the source spawns on its attack position.
        /// </summary>
        public List<string> SpawnConfigIDs;
        /// <summary>
        /// Stays -1 when the parameterless constructor is used.
        /// </summary>
        public int CreatedTick = -1;

        /// <summary>
        /// These flags record whether Tick already includes the boost or slow change, so the Adjust
        /// methods apply or undo each change only once.
        /// </summary>
        public bool IsBoosted;
        public bool IsSlowed;
        public bool IsKillOrder;

        /// <summary>
        /// If the order can hit more than once target, this value will be used to 
        /// calculate how much damage each target will take and what will be the order's source VFX.
        /// </summary>
        public int TargetCount = 1;

        /// <summary>
        /// Leaves every field at its default: CreatedTick stays -1, SpawnConfigIDs stays null and
        /// both ID lists start empty.
        /// </summary>
        public AIDamageOrder() {}
        
        /// <summary>
        /// Example: an order created at tick 100 with attackSpeedTick 10 and projectileTick 2 from
        /// a projectile unit gets ProjectileTick max(2+1, 5) = 5 and Tick 10+5+100 = 115, while a
        /// source with no projectile speed ignores projectileTick and lands at 110.
        /// </summary>
        public AIDamageOrder(AIRegisters source, AIRegisters target, 
            AIConfig_Damage config, int attackSpeedTick, int projectileTick, 
            bool canHitSelf = false, int overrideDamage = 0)
        {
            SourceID = source.AgentID;
            TargetID = target.AgentID;
            CreatedTick = AISystem.Instance.TotalTicks;

            SourceConfig = new AIRegConfig(source);
            TargetConfig = new AIRegConfig(target);

            DamageConfig = config;

            TargetIsImmune = target.ImmuneCount > 0;
            CanHitSelf = canHitSelf;
            OverrideDamage = overrideDamage;

            ProjectileDestinationX = target.PosX;
            ProjectileDestinationY = target.PosY;

            AttackSpeedTick = attackSpeedTick;

            //On Servers, units will do the damage sooner then what it looks like on the client.
            //Why? When the damage order is created, it's acting on where the character 
            //will be instead of where the character is.
            //While this is a good thing, we just need to push this a frame further so 
            //that it's on time on the client.
            if (source.Data.ProjectileSpeed > 0)
            {
                // Example: projectileTick 7 becomes 8; projectileTick 2 becomes 3 and is then
                // raised to 5.
                ProjectileTick = projectileTick + PROJECTILE_BUFFER;
                if(ProjectileTick < PROJECTILE_THRESHOLD)
                   ProjectileTick = PROJECTILE_THRESHOLD;
            }

            // AddRange copies the IDs into a new list, so later edits to the source's list do not
            // reach this order.
            if (source.Data.SpawnCustomOnAttackPosition == 1 && source.Data.SpawnCustomUnitID != null)
            {
                SpawnConfigIDs = new List<string>();
                SpawnConfigIDs.AddRange(source.Data.SpawnCustomUnitID);
            }

            IsBoosted = source.BoostCount > 0;
            IsSlowed = source.SlowCount > 0;
            Tick = AttackSpeedTick + ProjectileTick + CreatedTick;

            // Source is resolved through AISystem by SourceID here rather than taken from the
            // source argument; once TransformConfig is set the loop breaks, so only the first
            // transformation ID is used.
            for (int i = 0; i < Source.Data.TransformationIDs.Count; i++)
            {
                if (TransformConfig == null)
                {
                    AIUnitModel model = AISystem.Instance.GameDataProvider.GetUnitModel(Source.Data.TransformationIDs[i]);
                    AgentData transformedData = AgentData.CreateAgent(
                        Source.Data.CardID,
                        Source.Data.TransformationLevelOffset + 1,
                        model.StatsJSON);
                    TransformConfig = new AIConfig_Transform();
                    TransformConfig.TransformCardID = Source.Data.CardID;
                    TransformConfig.TransformModelID = model.ID;
                    TransformConfig.Duration = AIMath.MilisecondsToTicks(Source.Data.TransformationDuration);
                    TransformConfig.GridRange = AIMath.RangeToGrid(Source.Data.TransformationDiameter);
                    // The order's splash diameter is set to the transformation diameter, so
                    // ApplyDamage's splash pass uses the same RangeToGrid area as GridRange.
                    DamageConfig.SizeDiameter = Source.Data.TransformationDiameter;
                    break;
                }
            }
        }

        /// <summary>
        /// Looked up by TargetID on every read instead of being stored; ApplyDamage and
        /// RegisterDamageToAgent fall back to DamageConfig.SplashX and SplashY when it returns
        /// null, and JsonIgnore keeps it out of serialized orders.
        /// </summary>
        [JsonIgnore]
        public AIRegisters Target
        {
            get
            {
                return AISystem.Instance.GetAgentRegFromID(TargetID);
            }
            set
            {

            }
        }

        /// <summary>
        /// Looked up by SourceID on every read; the drain, unique-splash and knockback checks test
        /// it for null before using it.
        /// </summary>
        [JsonIgnore] 
        public AIRegisters Source
        {
            get
            {
                return AISystem.Instance.GetAgentRegFromID(SourceID);
            }
            set
            {

            }
        }

        /// <summary>
        /// Uses current Health, not RegisteredHealth; example: Health 100 and effective damage 100
        /// leaves 0, which counts as a kill.
        /// </summary>
        public bool WillKillTarget(AIRegisters targetRegisters)
        {
            return targetRegisters.Health - GetEffectiveDamageForTarget(targetRegisters) <= 0;
        }

        /// <summary>
        /// Books pending damage on the main target, skipped when the target is the source unless
        /// CanHitSelf is set, and on each secondary target; splash targets are booked later, inside
        /// ApplyDamage.
        /// </summary>
        public void RegisterDamage()
        {
            if (TargetID != SourceID || CanHitSelf)
                RegisterDamageToAgent(Target);

            for(int i = 0; i < SecondaryTargetIDs.Count; i++)
            {
                RegisterDamageToAgent(AISystem.Instance.GetAgentRegFromID(SecondaryTargetIDs[i]));
            }
        }

        /// <summary>
        /// Undoes RegisterDamage for the same agents using the effective damage computed now, so
        /// the books only balance when GetEffectiveDamageForTarget returns the same value both
        /// times.
        /// </summary>
        public void RevertDamage()
        {
            DamageOrderReverted = true;
            if (TargetID != SourceID || CanHitSelf)
                RevertDamageFromAgent(Target);
            for (int i = 0; i < SecondaryTargetIDs.Count; i++)
            {
                RevertDamageFromAgent(AISystem.Instance.GetAgentRegFromID(SecondaryTargetIDs[i]));
            }
        }

        /// <summary>
        /// Gets all AIRegisters that are within the range specified by size from the 
        /// location X/Y. 
        /// </summary>
        List<AIRegisters> GetSplashTargetRegs(int x, int y, int size)
        {
            List<AIRegisters> targetRegisters = new List<AIRegisters>();
            int range = AIMath.RangeToGrid(size);
            List<AIRegisters> allTargetRegs;

            // TargetFriendly selects the pool: 2 takes teams 0 and 1, 1 takes the source's own
            // team, and any other value takes the team of slot 1 - Slot, so a source in slot 0
            // draws from the team of slot 1.
            if (SourceConfig.TargetFriendly == 2)
            {
                allTargetRegs = new List<AIRegisters>();
                allTargetRegs.AddRange(AISystem.Instance.GetAllRegistersByTeam(0));
                allTargetRegs.AddRange(AISystem.Instance.GetAllRegistersByTeam(1));
            }
            else if (SourceConfig.TargetFriendly == 1)
                allTargetRegs = AISystem.Instance.GetAllRegistersByTeam(AISystem.SlotToTeam(SourceConfig.Slot));
            else
                allTargetRegs = AISystem.Instance.GetAllRegistersByTeam(AISystem.SlotToTeam(1 - SourceConfig.Slot));

            for (int i = 0; i < allTargetRegs.Count; i++)
            {
                AIRegisters reg = allTargetRegs[i];
                if(!reg.Active)
                    continue;

                // The main target is excluded by its snapshot ID because ApplyDamage already hits
                // it directly.
                if(reg.AgentID == TargetConfig.ID)
                    continue;

                if(!AISystem.CanTarget(SourceConfig.TargetType, reg))
                    continue;

                // Agents marked NotDamageable are skipped unless they are already in the DEATH
                // program.
                if (reg.Data.NotDamageable == 1 && reg.ProgramIndex != (int)AIAgent.ProgramStates.DEATH)
                    continue;

                // Measured from the splash point with size 0 to the agent with its own Size, in
                // grid units, and compared with the diameter converted by RangeToGrid.
                int distance = AIMath.GridDistance(x, y, 0, reg.PosX, reg.PosY, reg.Size, false);

                if(distance <= range)
                {
                    targetRegisters.Add(reg);
                }
            }

            return targetRegisters;
        }

    
        /// <summary>
        /// Hits the main and secondary targets first, then splash around the target's current
        /// position, then spawns units, posts the indicator and hands off the transform; it always
        /// returns true.
        /// </summary>
        public bool ApplyDamage()
        {
            //to remove killOrders baked from secondary targets
            bool killOrderlessRootDamage = Target == null;

            DamageOrderApplied = true;
            bool wasKillOrderBaked = false;
            // wasKillOrderBaked only records the main target's ApplyDamageToAgent result; results
            // from secondary targets are ignored.
            if (TargetID != SourceID || CanHitSelf)
                wasKillOrderBaked = ApplyDamageToAgent(Target);

            for (int i = 0; i < SecondaryTargetIDs.Count; i++)
            {
                ApplyDamageToAgent(AISystem.Instance.GetAgentRegFromID(SecondaryTargetIDs[i]));
            }

            int splashPosX = killOrderlessRootDamage ? DamageConfig.SplashX : Target.PosX;
            int splashPosY = killOrderlessRootDamage ? DamageConfig.SplashY : Target.PosY;
            // Each splash agent is registered and applied in the same call, unlike the main
            // target, and is recorded in SplashTargetIDs; an OverrideDamage order that reached its
            // target already zeroed SizeDiameter, so it skips this block.
            if (DamageConfig.SizeDiameter > 0)
            {
                List<AIRegisters> splashRegs = GetSplashTargetRegs(splashPosX, splashPosY, DamageConfig.SizeDiameter);

                for (int i = 0; i < splashRegs.Count; i++)
                {
                    AIRegisters reg = splashRegs[i];

                    // With UniqueSplashTargets set, an agent already in the source's
                    // DamageOverlapIDs is skipped and each newly hit agent is added, so later
                    // orders from that source do not splash it again while it stays listed.
                    if (Source != null
                        && Source.Data.UniqueSplashTargets == 1)
                    {
                        if (Source.DamageOverlapIDs.Contains(reg.AgentID))
                            continue;

                        Source.DamageOverlapIDs.Add(reg.AgentID);
                    }

                    RegisterDamageToAgent(reg);
                    ApplyDamageToAgent(reg, true);
                    SplashTargetIDs.Add(reg.AgentID);
                }
            }

            // Spawning is skipped when the main target no longer resolves; each unit spawns one
            // tick later at the splash position, in the source's slot, using the snapshot card ID
            // and level.
            if(!killOrderlessRootDamage && SpawnConfigIDs != null)
            {
                for (int i = 0; i < SpawnConfigIDs.Count; i++)
                {
                    AIUnitModel spawnModel = AISystem.Instance.GameDataProvider.GetUnitModel(SpawnConfigIDs[i]);

                    AgentData loadedAgent =
                        AgentData.CreateAgent(SourceConfig.CardID, SourceConfig.Level, spawnModel.StatsJSON);

                    AIAgentFactory.Config spawnConfig = new AIAgentFactory.Config(){
                        Tick = AISystem.Instance.TotalTicks + 1,
                        Slot = SourceConfig.Slot,
                        AgentDatas = new List<AgentData>() { loadedAgent },
                        Origin = new IntVector2( splashPosX, splashPosY),
                        Layouts = new List<IntVector2> {new IntVector2(splashPosX, splashPosY)},
                        Spawned = true
                    };

                    AIAgentFactory.CreateAgentsAndCommand(spawnConfig, AISystem.Instance, $"{SourceConfig.ID}");
                }
            }


            // The indicator needs something hit, a source MoveType below 3 or a positive
            // RemoveTime, and both a splash diameter and damage; it is drawn at DamageConfig's
            // splash point, not at splashPosX and splashPosY.
            if (ShowSplash)
            {
                if(wasKillOrderBaked || SplashTargetIDs.Count > 0)
                {
                    if (SourceConfig.MoveType < 3 || SourceConfig.RemoveTime > 0)
                    {
                        if (DamageConfig.SizeDiameter > 0 && DamageConfig.Damage > 0)
                        {
                            AIEventManager.Instance.Post(new AIEvent(null,
                                AIEvent.AIEventTypes.SPLASH_INDICATOR,
                                new AIConfig_Splash(DamageConfig.SplashX, DamageConfig.SplashY, DamageConfig.SizeDiameter)));
                        }
                    }
                }
            }

            // Handed over after the splash pass, so any agents ApplyTransformToAgent added during
            // this call are already in the config.
            if(TransformConfig != null)
            { 
                AISystem.Instance.AddTransformConfig(TransformConfig);
            }
            return true;
        }

        private void RevertDamageFromAgent(AIRegisters targetRegisters)
        {
            if (targetRegisters == null)
                return;

            int totalDamage = GetEffectiveDamageForTarget(targetRegisters);

            // Example: RegisteredHealth -20 with damage 50 gives -20+50 = 30 > 0, so the kill this
            // damage caused is cancelled before the negative amount is booked.
            if (targetRegisters.RegisteredHealth <= 0 && targetRegisters.RegisteredHealth + totalDamage > 0)
                targetRegisters.CancelKill();

            targetRegisters.RegisterDamage(SourceID, -totalDamage, Tick, false);
        }

        /// <summary>
        /// Registers this order's damage that will happen to a given agent.
        /// </summary>
        private bool RegisterDamageToAgent(AIRegisters targetRegisters)
        {
            if (targetRegisters == null)
                return false;

            // AgentType 2 and 4 never take damage, nor does an agent whose booked health is
            // already zero or below; a source with AttackOriginOnSelf never books damage on
            // itself.
            bool canDealDamage = targetRegisters.RegisteredHealth > 0 &&
                targetRegisters.Data.AgentType != 2 && 
                targetRegisters.Data.AgentType != 4;

            if (canDealDamage && SourceConfig.AttackOriginOnSelf == 1 &&
                targetRegisters.AgentID == SourceID)
                canDealDamage = false;

            if(!canDealDamage)
                return false;

            int totalDamage = GetEffectiveDamageForTarget(targetRegisters);

            // If the booking succeeds and at least one other agent lies in the splash area around
            // the target, the target's KillAgentID is cleared.
            if(targetRegisters.RegisterDamage(SourceID, totalDamage, Tick, TargetIsImmune))
            {
                if (DamageConfig.SizeDiameter > 0)
                {
                    int splashPosX = Target == null ? DamageConfig.SplashX : Target.PosX;
                    int splashPosY = Target == null ? DamageConfig.SplashY : Target.PosY;
                    List<AIRegisters> splashRegs = GetSplashTargetRegs(splashPosX, splashPosY, DamageConfig.SizeDiameter);

                    if (splashRegs.Count > 0)
                        targetRegisters.KillAgentID = string.Empty;
                }
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Applies this order's damage that will happen to a given agent.
        /// </summary>
        private bool ApplyDamageToAgent(AIRegisters targetRegisters, bool splash = false)
        {

            // A missing register, missing agent data or missing source snapshot makes the call
            // return false without any effect.
            if (targetRegisters == null)
                return false;
            
            if (targetRegisters.Data == null)
                return false;

            if (SourceConfig == null)
                return false;

            // Checks live Health here, where RegisterDamageToAgent checks RegisteredHealth.
            bool canDealDamage = targetRegisters.Health > 0 &&
                targetRegisters.Data.AgentType != 2 && 
                targetRegisters.Data.AgentType != 4;
            if (canDealDamage && SourceConfig.AttackOriginOnSelf == 1 && targetRegisters.AgentID == SourceID)
                canDealDamage = false;

            if(!canDealDamage)
                return false;
            
            int totalDamage = GetEffectiveDamageForTarget(targetRegisters);

            if (targetRegisters.ApplyDamage(SourceID, totalDamage, TargetIsImmune))
            {
                // A draining source heals itself by Drain, booked for the next tick and applied
                // now, unless it has a nonzero KillFrame at or before the current tick.
                if(Source != null && Source.Data.Drain > 0)
                {
                    if(Source.KillFrame == 0 || Source.KillFrame > AISystem.Instance.TotalTicks)
                    {
                        Source.RegisterDamage(SourceID, -Source.Data.Drain, AISystem.Instance.TotalTicks + 1);
                        Source.ApplyDamage(SourceID, -Source.Data.Drain);
                    }
                }
            }
            else
            {
                // Each duration in DamageConfig is in milliseconds and is converted to ticks
                // before its Set call.
                if (DamageConfig.ImmuneDuration > 0)
                {
                    targetRegisters.SetImmune(AIMath.MilisecondsToTicks((int)DamageConfig.ImmuneDuration));
                }

                // A nonzero CannotBoost blocks boosts, and tailwind only reaches agents with
                // MoveType 1 or 2.
                if(targetRegisters.Data.CannotBoost == 0)
                { 
                    if (DamageConfig.BoostDuration > 0)
                    {
                        targetRegisters.SetBoost(AIMath.MilisecondsToTicks((int)DamageConfig.BoostDuration));
                    }
                }

                if (DamageConfig.TailwindDuration > 0)
                {
                    if (targetRegisters.Data.MoveType == 1 || targetRegisters.Data.MoveType == 2)
                    {
                        targetRegisters.SetTailwind(AIMath.MilisecondsToTicks((int)DamageConfig.TailwindDuration));
                    }
                }

                // Knockback, slow, stun, freeze, stone, web and transform are applied only when
                // ImmuneCount is 0 at this point.
                if (targetRegisters.ImmuneCount == 0)
                {
                    if (targetRegisters.Data.MoveType == 1 || targetRegisters.Data.MoveType == 2)
                    {
                        if(SourceConfig.KnockbackConfig != null && targetRegisters.Data.Stationary == 0)
                        {
                            if(Source != null && SourceConfig.KnockbackConfig.Force < 0)
                            {
                                //Negative knockback force push the target from the position of the attacker instead of
                                //the center positiion of the attacker. Only pushes targets out of the attacker's radius
                                var distanceX = targetRegisters.PosX - Source.PosX;
                                var distanceY = targetRegisters.PosY - Source.PosY;
                                // This is the squared distance taken as an integer, compared with
                                // the squared radius.
                                var distance = System.Math.Abs(FInt.Create(distanceX*distanceX + distanceY*distanceY).IntValue);
                                // Example: a target 30 to the side and 40 above the source gives
                                // 900+1600 = 2500; with radius 40 (1600) it is pushed, with radius
                                // 60 (3600) it is not.
                                var radius = Source.GetRadius();
                                if (distance > radius * radius) 
                                    targetRegisters.SetKnockback(SourceConfig.KnockbackConfig);
                            }
                            else
                            {
                                targetRegisters.SetKnockback(SourceConfig.KnockbackConfig);
                            }
                        }
                    }

                    if (DamageConfig.SlowDuration > 0)
                    {
                        targetRegisters.SetSlow(AIMath.MilisecondsToTicks((int)DamageConfig.SlowDuration));
                    }
                    if (DamageConfig.StunDuration > 0)
                    {
                        targetRegisters.SetStun(AIMath.MilisecondsToTicks((int)DamageConfig.StunDuration));
                    }
                    if (DamageConfig.FreezeDuration > 0)
                    {
                        targetRegisters.SetFreeze(AIMath.MilisecondsToTicks((int)DamageConfig.FreezeDuration));
                    }
                    if (DamageConfig.StoneDuration > 0)
                    {
                        targetRegisters.SetStone(AIMath.MilisecondsToTicks((int)DamageConfig.StoneDuration));
                    }
                    if (DamageConfig.WebDuration > 0)
                    {
                        targetRegisters.SetWeb(AIMath.MilisecondsToTicks((int)DamageConfig.WebDuration));
                    }

                    // The target also joins the transform only when it has no active immunity.
                    ApplyTransformToAgent(targetRegisters);
                }
            }

            // Any positive damage raises an AIState below 1 to 1, whichever branch ran above.
            if (totalDamage > 0)
            {
                if (targetRegisters.AIState < 1)
                    targetRegisters.SetAIState(1);
            }

            // Returns true whenever the target was eligible for damage, whether or not
            // targetRegisters.ApplyDamage succeeded.
            return true;
        }

        /// <summary>
        /// A positive OverrideDamage wins and also rewrites DamageConfig, zeroing SizeDiameter for
        /// the rest of the order; otherwise Objective targets take TowerDamage instead of Damage,
        /// divided in FInt by TargetCount, so Damage 90 with TargetCount 3 gives 30.
        /// </summary>
        private int GetEffectiveDamageForTarget(AIRegisters targetRegisters)
        {
            if (OverrideDamage > 0)
            {
                DamageConfig.Damage = OverrideDamage;
                DamageConfig.TowerDamage = OverrideDamage;
                DamageConfig.SizeDiameter = 0;

                return OverrideDamage;
            }

            FInt totalDamage = DamageConfig.Damage;

            if (targetRegisters.Objective > 0)
                totalDamage = DamageConfig.TowerDamage;

            if (TargetCount > 1)
                totalDamage /= TargetCount;

            return totalDamage.IntValue;
        }

        /// <summary>
        /// Only agents with MoveType 1 or 2 and NotTransformable 0 are added, and nothing happens
        /// without a TransformConfig.
        /// </summary>
        private void ApplyTransformToAgent(AIRegisters targetRegisters)
        {
            if(TransformConfig != null && targetRegisters != null)
            {
                if(targetRegisters.Data.MoveType == 1 || targetRegisters.Data.MoveType == 2)
                {
                    if(targetRegisters.Data.NotTransformable == 0)
                    {
                        TransformConfig.TransformRegisters.Add(targetRegisters);
                    }
                }
            }
        }

        /// <summary>
        /// Rescales only the ticks left before the attack phase ends, Tick minus ProjectileTick, so
        /// projectile travel is unchanged; a start removes IntPercent(remaining, Boost) ticks, an
        /// end adds IntDivide(remaining, Boost) minus remaining, and after the phase ends only the
        /// flag changes.
        /// </summary>
        public void AdjustTickOnBoost(int attackStartTick, int currentDelay, bool start = true)
        {
            int currentTick = AISystem.Instance.TotalTicks;
            int finalTick = Tick - ProjectileTick;
            int remainingTicks = finalTick - currentTick;

            if (remainingTicks <= 0)
            {
                IsBoosted = start;
                return;
            }

            // The IsBoosted check turns a repeated start or end into a no-op, so the adjustment is
            // never applied twice.
            if (start && !IsBoosted)
            {
                int adjustAmount = AIMath.IntPercent(remainingTicks, AISystem.Boost);
                Tick -= adjustAmount;
                IsBoosted = true;
            }
            else if (!start && IsBoosted)
            {
                int adjustAmount = AIMath.IntDivide(remainingTicks, AISystem.Boost);
                adjustAmount-=remainingTicks;
                Tick += adjustAmount;
                IsBoosted = false;
            }
        }

        /// <summary>
        /// Mirrors AdjustTickOnBoost: a slow start lengthens the remaining attack phase by
        /// IntDivide(remaining, Slow) minus remaining, and the end removes IntPercent(remaining,
        /// Slow).
        /// </summary>
        public void AdjustTickOnSlow(int attackStartTick, int currentDelay, bool start = true)
        {
            int currentTick = AISystem.Instance.TotalTicks;
            int finalTick = Tick - ProjectileTick;
            int remainingTicks = finalTick - currentTick;

            if(remainingTicks <= 0)
            {
                IsSlowed = start;
                return;
            }

            if (start && !IsSlowed)
            {
                int adjustAmount = AIMath.IntDivide(remainingTicks, AISystem.Slow);
                adjustAmount -= remainingTicks;
                Tick += adjustAmount;

                IsSlowed = true;
            }
            else if (!start && IsSlowed)
            {
                int adjustAmount = AIMath.IntPercent(remainingTicks, AISystem.Slow);
                Tick -= adjustAmount;
                IsSlowed = false;
            }
        }
    
        /// <summary>
        /// Adds the stun length, in the same tick units as Tick, straight to the landing tick,
        /// including projectile time.
        /// </summary>
        public void AdjustTickOnStun(int stunDuration)
        {
            Tick += stunDuration;
        }

        //Another common place where we convert secs to frames.
        public static int FrameFromTime(float t)
        {
            // Rounds up to a whole number of simulation intervals first, then multiplies by the
            // frequency and truncates with the int cast.
            float newT = RoundTimeToNearestIntervalInSeconds(t);
            int ret = (int)(newT * AISystem.SIMULATION_FREQUENCY_F);

            return ret;
        }

        public static float RoundTimeToNearestIntervalInSeconds(float t)
        {
            float interval = 1f / AISystem.SIMULATION_FREQUENCY_F;

            // Negative times clamp to zero, so the result is never negative.
            if(t <= 0f)
                t = 0f;

            return (float)Math.Ceiling(t / interval) * interval;
        }

        /// <summary>
        /// Value snapshot of an agent's registers and data taken when the order is built;
        /// JsonIgnore keeps KnockbackConfig out of serialized output.
        /// </summary>
        [Serializable]
        public class AIRegConfig
        {
            public string ID;
            public string CardID;
            public int Level;
            public int Slot;
            public int ProgramIndex;

            public int PosX;
            public int PosY;

            public int TargetFriendly;
            public int RemoveTime;
            public int AttackOriginOnSelf;
            public int SpawnCustomOnAttackPosition;

            public int TargetType;
            public int MoveType;

            [JsonIgnore]
            public AIConfig_Knockback KnockbackConfig;

            public AIRegConfig(AIRegisters reg)
            {
                ID = reg.AgentID;
                CardID = reg.CardID;
                Level = reg.Level;
                Slot = reg.Slot;

                PosX = reg.PosX;
                PosY = reg.PosY;

                TargetFriendly = reg.Data.TargetFriendly;
                TargetType = reg.Data.TargetType;
                MoveType = reg.Data.MoveType;
                
                ProgramIndex = reg.ProgramIndex;

                AttackOriginOnSelf = reg.Data.AttackOriginOnSelf;
                RemoveTime = reg.Data.RemoveTime;
                SpawnCustomOnAttackPosition = reg.Data.SpawnCustomOnAttackPosition;

                // ApplyDamageToAgent treats a null KnockbackConfig as no knockback.
                KnockbackConfig = AIConfig_Knockback.CreateConfig(reg);
            }

            /// <summary>
            /// Leaves every field at its default, including a null KnockbackConfig.
            /// </summary>
            public AIRegConfig(){}
        }
    }
}
