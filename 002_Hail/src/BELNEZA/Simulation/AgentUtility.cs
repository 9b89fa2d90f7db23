/*
 * Reads, writes and levels up the stats of an AgentData model, using short text IDs and StatTypes
 * values. Level growth splits the comma-separated GrowthFormula into definitions. For each one it
 * reads the named stat with GetAgentAttributeByID, grows it with GetGrowthDefinitionsByLevel or
 * picks it from a semicolon list, and writes it back with AdjustAgentAttributeByID, so a growth ID
 * only takes effect if both switches know it. Damage curves are parsed into DamageCurveValues on
 * first use and then looked up by attack count. The nested MoveSpeed class loads a speed and label
 * table from a JSON game constant on first use and serves the GRID_SPEED case of
 * GetAgentDataAttribute.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json.Linq;

using UnityEngine;

using BELNEZA.Keystone;

using Random = UnityEngine.Random;


namespace BELNEZA.Simulation {
    /// <summary>
    /// A static class for mutating, fetching and changing stats when loading agents into
    /// </summary>
    public static class AgentUtility {

        /// <summary>
        /// AgentData.AgentType: a damager (a spell's area) takes no damage and lives out its
        /// lifetime by count, not by losing health.
        /// </summary>
        public enum AgentType {
            /// <summary>
            /// The value 2 must match the AgentType number stored in AgentData; only this one type
            /// is named in the enum.
            /// </summary>
            Damager = 2,
        }

        /// <summary>
        /// AgentData.MoveType: static agents are buildings and towers.
        /// </summary>
        public enum MoveType {
            /// <summary>
            /// Tied to AISystem.MOVETYPE_STATIC, so comparisons against AgentData.MoveType use the
            /// same number that AISystem uses.
            /// </summary>
            Static = AISystem.MOVETYPE_STATIC,
        }

        /// <summary>
        /// Converts a Damage Curve String to a Dictionary of Attack Counts and Damage
        /// </summary>
        /// <param name="data"></param>
        public static void ParseDamageCurve(AgentData data) {
            // The table is cleared first so that parsing again replaces it rather than appending
            // to it; each entry has the form "count:damage", e.g. "3:150" maps attack count 3 to
            // 150.
            data.DamageCurveValues.Clear();
            for(int i = 0; i < data.DamageCurveString.Count; i++) {
                string[] curve = data.DamageCurveString[i].Split(':');

                // Entries without a colon are skipped, and any fields after the second are
                // ignored.
                if(curve.Length < 2) {
                    continue;
                }

                int attackCount = -1;
                int dmg = 100;

                Int32.TryParse(curve[0], out attackCount);
                Int32.TryParse(curve[1], out dmg);

                // Only non-negative counts are stored, so an entry such as "-1:200" is dropped.
                if(attackCount >= 0) {
                    data.DamageCurveValues.Add(attackCount, dmg);
                }
            }
        }

        /// <summary>
        /// Gets the damage multiplier at a certain attack count
        /// </summary>
        /// <param name="data"></param>
        public static int GetDamageAtCurve(AgentData data, int attackCount) {
            // The curve is parsed the first time it is looked up; if the strings yield no entries,
            // it is parsed again on every call and the result stays at 100.
            if(data.DamageCurveValues.Count < 1) {
                ParseDamageCurve(data);
            }

            int dmg = 100;
            // Each entry whose count is at or below attackCount overwrites dmg, so the last
            // qualifying entry in enumeration order wins. With entries 0:100, 3:150 and 5:200
            // added in that order, attackCount 4 gives 150 and attackCount 7 gives 200; an
            // attackCount below every key keeps 100.
            foreach(KeyValuePair<int, int> kvp in data.DamageCurveValues) {
                if(kvp.Key <= attackCount) {
                    dmg = kvp.Value;
                }
            }

            return dmg;
        }

        /// <summary>
        /// Takes the growth formula in AgentData and returns the unit with the new stats - EX for a level 25 Unit from level 1
        /// </summary>
        /// <param name="agent"></param>
        /// <returns></returns>
        public static AgentData GetAgentDataForLevel(AgentData agent) {
            // GrowthFormula holds comma-separated definitions of the form "id:value:op", e.g.
            // "hhp:50:add" or "dbd:10:mult".
            string[] gb = agent.GrowthFormula.Split(',');
            foreach(string defs in gb) {
                string[] s = defs.Split(':');
                // Definitions with fewer than three colon-separated parts are skipped.
                if(s.Length < 3) {
                    //invalid
                    continue;
                }
                int i = 0;
                // A numeric middle field is a per-level growth amount applied (Level - 1) times,
                // so a level 1 agent is unchanged. Example: Health 1000 with "hhp:50:add" at Level
                // 3 grows twice, 1000 → 1050 → 1100, and 1100 is written back.
                if(Int32.TryParse(s[1], out i)) {
                    //we have a growth def
                    int stat = GetAgentAttributeByID(s[0], agent);
                    string op = s[2];

                    i = GetGrowthDefinitionsByLevel(stat, i, (int)(agent.Level - 1), op);

                    i = AdjustAgentAttributeByID(s[0], i, agent);
                } else {
                    //maybe a list
                    if(s[2] == "list") {
                        // A non-numeric middle field with op "list" holds one semicolon-separated
                        // value per level, e.g. "hhp:1000;1100;1210:list".
                        string[] alist = s[1].Split(';');
                        if(alist.Length > 0) {
                            // The value read here is replaced by the list entry at index Level -
                            // 1, so Level 2 picks the second value, 1100. The list needs an entry
                            // at that index, and an entry that does not parse sets the stat to 0.
                            int stat = GetAgentAttributeByID(s[0], agent);
                            //get level limited list item

                            Int32.TryParse(alist[(int)(agent.Level - 1)], out stat);

                            i = AdjustAgentAttributeByID(s[0], stat, agent);
                        }
                    }
                }
            }

            // The stats are changed on the agent that was passed in, and that same agent is
            // returned.
            return agent;
        }

        /// <summary>
        /// Takes the growth formula in AgentData and returns the unit with the new stats - EX for a level 25 Unit from level 1
        /// </summary>
        /// <param name="agent"></param>
        /// <returns></returns>
        public static AgentData GetDeltaLevelAgentData(AgentData agent, int level) {
            // Parses the formula the same way as GetAgentDataForLevel, but growth starts from the
            // agent's current stats and applies exactly `level` steps instead of Level - 1, so the
            // agent moves up by `level` levels from where it is.
            string[] gb = agent.GrowthFormula.Split(',');
            foreach(string defs in gb) {
                string[] s = defs.Split(':');
                if(s.Length < 3) {
                    //invalid
                    continue;
                }
                int i = 0;
                if(Int32.TryParse(s[1], out i)) {
                    //we have a growth def
                    int stat = GetAgentAttributeByID(s[0], agent);
                    string op = s[2];

                    // Example: Damage 200 with "dbd:20:add" and level 2 gives 200 → 220 → 240,
                    // while level 0 leaves it unchanged.
                    i = GetGrowthDefinitionsByLevel(stat, i, level, op);

                    i = AdjustAgentAttributeByID(s[0], i, agent);
                } else {
                    //maybe a list
                    if(s[2] == "list") {
                        string[] alist = s[1].Split(';');
                        if(alist.Length > 0) {
                            // List mode reads index Level + level - 1, the entry for the target
                            // level: an agent at Level 3 with level 2 reads the fifth value.
                            int stat = GetAgentAttributeByID(s[0], agent);
                            //get level limited list item

                            Int32.TryParse(alist[(int)(agent.Level + level - 1)], out stat);

                            i = AdjustAgentAttributeByID(s[0], stat, agent);
                        }
                    }
                }
            }

            // Neither level method writes data.Level itself; only the stats named in the formula
            // change.
            return agent;
        }

        /// <summary>
        /// Adjusts an agent by setting the stat with the ID 
        /// </summary>
        /// <param name="id">The stat ID we want to CHange</param>
        /// <param name="amount">The amount to set</param>
        /// <param name="data">The agent model</param>
        /// <returns></returns>
        static int AdjustAgentAttributeByID(string id, int amount, AgentData data) {
            // Only the IDs in this switch can be written. An ID that GetAgentAttributeByID can
            // read but that is missing here, such as "hrn" or "sms", is grown and then discarded,
            // and an unknown ID returns 0 without changing anything. Each case assigns the stat
            // and returns the stored value cast to int.
            switch(id) {
                case "hhp": { return (int)(data.Health = amount); }
                case "hsh": { return (int)(data.Shield = amount); }
                case "dbd": { return (int)(data.Damage = amount); }
                case "dmd": { return (int)(data.MaxDamage = amount); }
                case "dct": { return (int)(data.CrownTowerDamage = amount); }
                case "dcd": { return (int)(data.ChargeDamage = amount); }
                case "dcc": { return (int)(data.ChargeCrownTowerDamage = amount); }
                case "ddd": { return (int)(data.DeathDamage = amount); }
                case "dsd": { return (int)(data.SpawnDamage = amount); }
                case "wlo": { return (int)(data.SpawnLevelOffset = amount); }
                case "vlo": { return (int)(data.SpawnOnDeathLevelOffset = amount); }
                case "ulo": { return (int)(data.SpawnOnSpawnLevelOffset = amount); }
                case "lcm": { return (int)(data.LevelCommon = amount); }
                case "lrr": { return (int)(data.LevelRare = amount); }
                case "lep": { return (int)(data.LevelEpic = amount); }
                case "lle": { return (int)(data.LevelLegendary = amount); }
                case "zfd": { return (int)(data.FreezeDuration = amount); }
                case "zsd": { return (int)(data.StunDuration = amount); }
                case "zsl": { return (int)(data.SlowDuration = amount); }
                case "zbo": { return (int)(data.BoostDuration = amount); }
                case "zim": { return (int)(data.ImmuneDuration = amount); }
                case "yfd": { return (int)(data.FreezeDurationOnSpawn = amount); }
                case "ysd": { return (int)(data.StunDurationOnSpawn = amount); }
                case "ysl": { return (int)(data.SlowDurationOnSpawn = amount); }
                case "ybo": { return (int)(data.BoostDurationOnSpawn = amount); }
                case "yim": { return (int)(data.ImmuneDurationOnSpawn = amount); }
                case "xfd": { return (int)(data.FreezeDurationOnDeath = amount); }
                case "xsd": { return (int)(data.StunDurationOnDeath = amount); }
                case "xsl": { return (int)(data.SlowDurationOnDeath = amount); }
                case "xbo": { return (int)(data.BoostDurationOnDeath = amount); }
                case "xim": { return (int)(data.ImmuneDurationOnDeath = amount); }
                case "tdu": { return (int)(data.TransformationDuration = amount); }
                case "tlo": { return (int)(data.TransformationLevelOffset = amount); }
                case "zkf": { return (int)(data.KnockbackForce = amount); }
                case "zkd": { return (int)(data.KnockbackDecay = amount); }
                case "ykf": { return (int)(data.SpawnKnockbackForce = amount); }
                case "ykd": { return (int)(data.SpawnKnockbackDecay = amount); }
                case "xkf": { return (int)(data.DeathKnockbackForce = amount); }
                case "xkd": { return (int)(data.DeathKnockbackDecay = amount); }
                case "passdmg": { return (int)(data.PassiveDamage = amount); }
                case "slt": { return (int)(data.Lifetime = amount); }
                case "ytd": { return (int)(data.SpawnTurretDamage = amount); }
                case "xtd": { return (int)(data.DeathTurretDamage = amount); }
                default: { return 0; }
            }
        }

        /// <summary>
        /// Returns a stat value by the ID - MUST MATCH FORMUAL IDs
        /// </summary>
        /// <param name="id"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int GetAgentAttributeByID(string id, AgentData data) {
            // These IDs must match the ones used in GrowthFormula and in AdjustAgentAttributeByID.
            // Unknown IDs read as 0, so a growth definition with an unknown ID computes from a
            // base of 0.
            switch(id) {
                case "btf": { return data.TargetFriendly; }
                case "bst": { return data.Stationary; }
                case "bnt": { return data.NotTargettable; }
                case "bat": { return data.AgentType; }
                case "bsi": { return data.SpecialIdentifier; }
                case "btg": { return data.TargetType; }
                case "bpt": { return (int)data.ProjectileType; }
                case "bmv": { return data.MoveType; }
                case "bsk": { return (int)data.SpawnFromBase; }
                case "bcp": { return (int)data.CanPush; }
                case "bcb": { return (int)data.CannotBoost; }
                case "hao": { return (int)data.AttackOriginOnSelf; }
                case "hda": { return (int)data.DieOnAttack; }
                case "hsp": { return (int)data.UseSelfProjectile; }
                case "hfd": { return (int)data.AlwaysFacePlayer; }
                case "sms": { return (int)data.MoveSpeed; }
                // "sss" reads the same MoveSpeed field as "sms".
                case "sss": { return (int)data.MoveSpeed; }
                case "scs": { return (int)data.ChargeMoveSpeed; }
                case "swt": { return data.Weight; }
                case "ssz": { return data.Size; }
                case "sbs": { return (int)data.BuildingSize; }
                case "sdt": { return (int)data.DeployTime; }
                case "sds": { return (int)data.SpawnTime; }
                case "spt": { return (int)data.SpellTime; }
                case "set": { return (int)data.SpellEndTime; }
                case "sch": { return (int)data.ChargeTime; }
                case "sst": { return (int)data.StealthTime; }
                case "sct": { return (int)data.CustomTime; }
                case "slt": { return (int)data.Lifetime; }
                case "sit": { return (int)data.InstantLifetime; }
                case "ssr": { return (int)data.ShieldRechargeTime; }
                case "srt": { return (int)data.RemoveTime; }
                case "sxt": { return (int)data.DestroyTime; }
                case "swu": { return (int)data.WindupTime; }
                case "seg": { return (int)data.EnergyGenerationTime; }

                // Of the IDs above this point, only "slt" can also be written by
                // AdjustAgentAttributeByID.
                case "hhp": { return (int)data.Health; }
                case "hsh": { return (int)data.Shield; }
                case "hdr": { return (int)data.Drain; }
                case "hhs": { return (int)data.HitSpeed; }
                case "hsi": { return (int)data.Sight; }
                case "hrn": { return (int)data.Range; }
                case "hsd": { return (int)data.SplashDiameter; }
                case "hps": { return (int)data.ProjectileSpeed; }
                case "hpt": { return (int)data.TrajectoryMultiplier; }
                case "hjm": { return (int)data.CanJumpRiver; }
                case "hha": { return (int)data.ScanPreviousHordeAgentAttack; }
                case "passdmg": { return (int)data.PassiveDamage; }
                case "passdia": { return (int)data.PassiveDamageDiameter; }
                case "htw": { return (int)data.TailwindDiameter; }

                case "dbd": { return (int)data.Damage; }
                case "dmd": { return (int)data.MaxDamage; }
                case "dtc": { return (int)data.TargetCount; }
                case "ddv": { return (int)data.DivideDamageForTargets; }
                case "dct": { return (int)data.CrownTowerDamage; }
                case "dcd": { return (int)data.ChargeDamage; }
                case "dst": { return (int)data.StealthDamage; }
                case "dcc": { return (int)data.ChargeCrownTowerDamage; }
                case "dmc": { return (int)data.DamageMultiplierCount; }
                case "ddd": { return (int)data.DeathDamage; }
                case "ddi": { return (int)data.DeathDamageDiameter; }
                case "dsd": { return (int)data.SpawnDamage; }
                case "dsi": { return (int)data.SpawnDamageDiameter; }

                // The spawn, death-spawn, spawn-on-spawn and transformation list IDs return the
                // number of elements, not their contents.
                case "wpn": { return data.SpawnUnitID.Count; }
                case "wpc": { return data.SpawnCount.Count; }
                case "wsf": { return (int)data.SpawnFrequency; }
                case "wlo": { return (int)data.SpawnLevelOffset; }
                case "wfo": { return (int)data.SpawnFrameOffset; }

                case "vpn": { return data.SpawnOnDeathUnitID.Count; }
                case "vpc": { return data.SpawnOnDeathCount.Count; }
                case "vlo": { return (int)data.SpawnOnDeathLevelOffset; }

                case "upn": { return data.SpawnOnSpawnUnitID.Count; }
                case "upc": { return data.SpawnOnSpawnCount.Count; }
                case "ulo": { return (int)data.SpawnOnSpawnLevelOffset; }

                case "lcm": { return (int)data.LevelCommon; }
                case "lrr": { return (int)data.LevelRare; }
                case "lep": { return (int)data.LevelEpic; }
                case "lle": { return (int)data.LevelLegendary; }

                case "tpn": { return data.TransformationIDs.Count; }
                case "tlo": { return (int)data.TransformationLevelOffset; }
                case "tdu": { return (int)data.TransformationDuration; }
                case "tdi": { return (int)data.TransformationDiameter; }
                case "tsc": { return (int)data.TransformationSchedule; }

                case "zfd": { return (int)data.FreezeDuration; }
                case "zsd": { return (int)data.StunDuration; }
                case "zsl": { return (int)data.SlowDuration; }
                case "zbo": { return (int)data.BoostDuration; }
                case "zim": { return (int)data.ImmuneDuration; }

                case "yfd": { return (int)data.FreezeDurationOnSpawn; }
                case "ysd": { return (int)data.StunDurationOnSpawn; }
                case "ysl": { return (int)data.SlowDurationOnSpawn; }
                case "ybo": { return (int)data.BoostDurationOnSpawn; }
                case "yim": { return (int)data.ImmuneDurationOnSpawn; }

                case "xfd": { return (int)data.FreezeDurationOnDeath; }
                case "xsd": { return (int)data.StunDurationOnDeath; }
                case "xsl": { return (int)data.SlowDurationOnDeath; }
                case "xbo": { return (int)data.BoostDurationOnDeath; }
                case "xim": { return (int)data.ImmuneDurationOnDeath; }

                case "zkf": { return (int)data.KnockbackForce; }
                case "zkd": { return (int)data.KnockbackDecay; }

                case "ykf": { return (int)data.SpawnKnockbackForce; }
                case "ykd": { return (int)data.SpawnKnockbackDecay; }

                case "xkf": { return (int)data.DeathKnockbackForce; }
                case "xkd": { return (int)data.DeathKnockbackDecay; }

                case "xtd": { return (int)data.DeathTurretDamage; }
                case "ytd": { return (int)data.SpawnTurretDamage; }
                default: { return 0; }
            }
        }

        /// <summary>
        /// Gets a Strring string by ID from an agent model
        /// </summary>
        /// <param name="statType"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static string GetAgentDataAttributeString(StatTypes statType, AgentData data) {
            // Returns an empty string for every statType.
            return "";
        }

        /// <summary>
        /// Gets a string list by ID from an agent model
        /// </summary>
        /// <param name="statType"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static List<string> GetAgentDataAttributeStringList(StatTypes statType, AgentData data) {
            // The listed stat types return the model's list for that stat; any other statType gets
            // a new empty list.
            switch(statType) {
                case StatTypes.SPAWN_SPAWN_ID: { return data.SpawnOnSpawnUnitID; }
                case StatTypes.SPAWN_ID: { return data.SpawnUnitID; }
                case StatTypes.DEATH_SPAWN_ID: { return data.SpawnOnDeathUnitID; }
                case StatTypes.TRANSFORM_ID: { return data.TransformationIDs; }
                default:{
                        return new List<string>();
                    }
            }
        }

        /// <summary>
        /// Gets an integer list by ID from an agent model
        /// </summary>
        /// <param name="statType"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static List<int> GetAgentDataAttributeIntList(StatTypes statType, AgentData data) {
            // Count lists come straight from the model, while level lists are built here.
            List<int> outList = new List<int>();
            switch(statType) {
                case StatTypes.SPAWN_COUNT: { return data.SpawnCount; }
                case StatTypes.DEATH_SPAWN_COUNT: { return data.SpawnOnDeathCount; }
                case StatTypes.SPAWN_SPAWN_COUNT: { return data.SpawnOnSpawnCount; }

                case StatTypes.SPAWN_LEVEL: {
                        // Adds one level per spawned unit ID, all with the same value from
                        // GetAgentDataAttribute: Level 5 with SpawnLevelOffset -1 and three spawn
                        // IDs gives [4, 4, 4].
                        for(int i = 0; i < data.SpawnUnitID.Count; i++) {
                            outList.Add(GetAgentDataAttribute(statType, data));
                        }
                        return outList;
                    }
                case StatTypes.DEATH_SPAWN_LEVEL: {
                        for(int i = 0; i < data.SpawnOnDeathUnitID.Count; i++) {
                            outList.Add(GetAgentDataAttribute(statType, data));
                        }
                        return outList;
                    }
                case StatTypes.SPAWN_SPAWN_LEVEL: {
                        for(int i = 0; i < data.SpawnOnSpawnUnitID.Count; i++) {
                            outList.Add(GetAgentDataAttribute(statType, data));
                        }
                        return outList;
                    }
                default: {
                        return new List<int>();
                    }
            }
        }

        /// <summary>
        /// Gets an integer stat by ID from an agent model
        /// </summary>
        /// <param name="statType"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        public static int GetAgentDataAttribute(StatTypes statType, AgentData data) {
            // A null model reads as 0 for every stat.
            if(data == null) {
                return 0;
            }
            switch(statType) {
                case StatTypes.HEALTH: { return (int)data.Health; }
                case StatTypes.DAMAGE: { return (int)data.Damage; }
                case StatTypes.CHARGE_DAMAGE: { return (int)data.ChargeDamage; }
                case StatTypes.TOWER_DAMAGE: { return (int)data.CrownTowerDamage; }
                case StatTypes.CHARGE_TOWER_DAMAGE: { return (int)data.ChargeCrownTowerDamage; }
                case StatTypes.MOVE_DAMAGE: { return data.MoveDamage; }
                case StatTypes.MOVE_SPEED: { return (int)data.MoveSpeed; }
                // Converts the raw move speed through the MoveSpeed table; a speed missing from
                // the table gives 50.
                case StatTypes.GRID_SPEED: { return MoveSpeed.GetGridSpeed((int)data.MoveSpeed); }
                case StatTypes.HIT_SPEED: { return (int)data.HitSpeed; }
                case StatTypes.SHIELD: { return (int)data.Shield; }
                case StatTypes.DRAIN: { return (int)data.Drain; }
                case StatTypes.ATTACK_RANGE: { return (int)data.Range; }
                case StatTypes.SIGHT: { return (int)data.Sight; }
                case StatTypes.SPLASH_DIAMETER: { return (int)(data.SplashDiameter); }
                case StatTypes.DEPLOY_TIME: { return (int)data.DeployTime; }
                case StatTypes.SPAWN_TIME: { return (int)data.SpawnTime; }
                case StatTypes.LIFE_TIME: { return (int)(data.Lifetime); }
                case StatTypes.SPAWN_FREQUENCY: { return (int)data.SpawnFrequency; }
                case StatTypes.TARGET_TYPE: { return data.TargetType; }
                case StatTypes.MOVEMENT_TYPE: { return data.MoveType; }
                // MOVEMENT_DELAY is fixed at 0, and PROJECTILE_DISTANCE below reads the same
                // ProjectileSpeed field as PROJECTILE_SPEED.
                case StatTypes.MOVEMENT_DELAY: { return 0; }
                case StatTypes.PROJECTILE_SPEED: { return (int)(data.ProjectileSpeed); }
                // HitSpeed is halved and snapped to multiples of 33, rounding up for the start and
                // down for the end. Example: HitSpeed 1200 gives 1200 / 33 / 2 ≈ 18.18, so start =
                // 19 × 33 = 627 and end = 18 × 33 = 594; when the halved value is a whole number,
                // both results are equal.
                case StatTypes.HIT_SPEED_START: { return (int)(Math.Ceiling((int)data.HitSpeed / 33.0 / 2.0) * 33); }
                case StatTypes.HIT_SPEED_END: { return (int)(Math.Floor((int)data.HitSpeed / 33.0 / 2.0) * 33); }
                case StatTypes.PROJECTILE_DISTANCE: { return (int)(data.ProjectileSpeed); }
                case StatTypes.SIZE: { return (int)(data.Size); }
                case StatTypes.REMOVE_TIME: { return (int)(data.RemoveTime); }
                case StatTypes.CUSTOM_TIME: { return (int)(data.CustomTime); }
                // A spawned unit's level is the agent's Level plus the matching offset, e.g. Level
                // 9 with offset -2 gives 7.
                case StatTypes.SPAWN_LEVEL: { return (int)(data.SpawnLevelOffset + data.Level); }
                case StatTypes.DEATH_SPAWN_LEVEL: { return (int)(data.SpawnOnDeathLevelOffset + data.Level); }
                case StatTypes.SPAWN_SPAWN_LEVEL: { return (int)(data.SpawnOnSpawnLevelOffset + data.Level); }
                case StatTypes.TRANSFORM_LEVEL: { return (int)(data.TransformationLevelOffset + data.Level); }

                case StatTypes.TRANSFORM_DURATION: { return (int)(data.TransformationDuration); }
                case StatTypes.DEATH_DAMAGE: { return (int)(data.DeathDamage); }
                case StatTypes.SPAWN_DAMAGE: { return (int)(data.SpawnDamage); }
                case StatTypes.TRANSFORM_DIAMETER: { return (int)(data.TransformationDiameter); }
                case StatTypes.DEATH_DAMAGE_DIAMETER: { return (int)(data.DeathDamageDiameter); }
                case StatTypes.SPAWN_DAMAGE_DIAMETER: { return (int)(data.SpawnDamageDiameter); }

                case StatTypes.STUN_DURATION: { return (int)(data.StunDuration); }
                case StatTypes.DEATH_STUN_DURATION: { return (int)(data.StunDurationOnDeath); }
                case StatTypes.SPAWN_STUN_DURATION: { return (int)(data.StunDurationOnSpawn); }
                case StatTypes.FREEZE_DURATION: { return (int)(data.FreezeDuration); }
                case StatTypes.DEATH_FREEZE_DURATION: { return (int)(data.FreezeDurationOnDeath); }
                case StatTypes.SPAWN_FREEZE_DURATION: { return (int)(data.FreezeDurationOnSpawn); }
                case StatTypes.SLOW_DURATION: { return (int)(data.SlowDuration); }
                case StatTypes.DEATH_SLOW_DURATION: { return (int)(data.SlowDurationOnDeath); }
                case StatTypes.SPAWN_SLOW_DURATION: { return (int)(data.SlowDurationOnSpawn); }
                case StatTypes.BOOST_DURATION: { return (int)(data.BoostDuration); }
                case StatTypes.DEATH_BOOST_DURATION: { return (int)(data.BoostDurationOnDeath); }
                case StatTypes.SPAWN_BOOST_DURATION: { return (int)(data.BoostDurationOnSpawn); }
                case StatTypes.IMMUNE_DURATION: { return (int)(data.ImmuneDuration); }
                case StatTypes.DEATH_IMMUNE_DURATION: { return (int)(data.ImmuneDurationOnDeath); }
                case StatTypes.SPAWN_IMMUNE_DURATION: { return (int)(data.ImmuneDurationOnSpawn); }

                case StatTypes.KNOCKBACK_FORCE: { return (int)(data.KnockbackForce); }
                case StatTypes.KNOCKBACK_DECAY: { return (int)(data.KnockbackDecay); }

                case StatTypes.SPAWN_KNOCKBACK_FORCE: { return (int)(data.SpawnKnockbackForce); }
                case StatTypes.SPAWN_KNOCKBACK_DECAY: { return (int)(data.SpawnKnockbackDecay); }

                case StatTypes.DEATH_KNOCKBACK_FORCE: { return (int)(data.DeathKnockbackForce); }
                case StatTypes.DEATH_KNOCKBACK_DECAY: { return (int)(data.DeathKnockbackDecay); }

                case StatTypes.DAMAGE_PER_SECOND: {
                        // Guards the division below, so a zero or negative hit speed yields 0.
                        if(data.HitSpeed <= 0) {
                            return 0;
                        }
                        // Damage is scaled by 1000 before it is divided by HitSpeed, and the
                        // result is truncated to an integer: Damage 100 and HitSpeed 1200 give
                        // 100000 / 1200 = 83.
                        int total = (int)(data.Damage * (SafeInt)1000);
                        total = (int)(total / data.HitSpeed);
                        return total;
                    }
                case StatTypes.SPECIAL_BEHAVIOR_SPAWN: { return (int)(data.SpecialBehaviorSpawn); }
                case StatTypes.SPECIAL_BEHAVIOR_ACT: { return (int)(data.SpecialBehaviorAct); }
                case StatTypes.SPECIAL_BEHAVIOR_DEATH: { return (int)(data.SpecialBehaviorDeath); }

                case StatTypes.PREFAB_CONFIG: { return (int)(data.PrefabConfig); }

                case StatTypes.SPAWN_TURRET_DAMAGE: { return (int)(data.SpawnTurretDamage); }
                case StatTypes.DEATH_TURRET_DAMAGE: { return (int)(data.DeathTurretDamage); }

                case StatTypes.LEVEL_COMMON: { return (int)(data.LevelCommon); }
                case StatTypes.LEVEL_RARE: { return (int)(data.LevelRare); }
                case StatTypes.LEVEL_EPIC: { return (int)(data.LevelEpic); }
                case StatTypes.LEVEL_LEGENDARY: { return (int)(data.LevelLegendary); }

                default: { return 0; }
            }
        }

        /// <summary>
        /// Returns a growth def based on level - aka level up an agent
        /// </summary>
        /// <param name="input"></param>
        /// <param name="definition"></param>
        /// <param name="level"></param>
        /// <param name="op"></param>
        /// <returns></returns>
        static int GetGrowthDefinitionsByLevel(int input, int definition, int level, string op) {
            // Applies `level` growth steps to input, so a level of 0 or less returns input
            // unchanged. Any op other than "mult" adds the fixed definition at each step.
            int outValue = input;
            int def = definition;
            for(int i = 0; i < level; i++) {
                if(op == "mult") {
                    // With "mult", the step is recomputed from the running value through
                    // AIMath.IntPercent, so growth compounds: each step's amount depends on the
                    // value reached after the previous step.
                    def = AIMath.IntPercent(outValue, definition);
                }

                outValue += def;
            }

            return outValue;
        }


        /// <summary>
        /// Holds two lookups keyed by the move speed ID from the agent data, one for grid speed per
        /// frame and one for a label string; both are filled by the same Init on first use.
        /// </summary>
        public static class MoveSpeed {
            const int DEFAULT_SPEED = 50;
            const string DEFAULT_LOC = "Reasonably Speedy";

            /// <summary>
            /// Set only after the JSON parses to a non-null root, so a load that returns early is
            /// tried again on the next lookup.
            /// </summary>
            public static bool _init = false;
            static Dictionary<int, int> _dict = new Dictionary<int, int>();
            static Dictionary<int, string> _locDict = new Dictionary<int, string>();

            /// <summary>
            /// Tries to find the GRID TILE SPEED per frame based on the int provided in the UI/API - returns default if it can't be found
            /// </summary>
            /// <param name="moveSpeed"></param>
            /// <returns></returns>
            public static int GetGridSpeed(int moveSpeed) {
                // The first lookup runs Init; a speed ID missing from the table returns
                // DEFAULT_SPEED.
                if(!_init) {
                    Init();
                }
                if(_dict.ContainsKey(moveSpeed)) {
                    return _dict[moveSpeed];
                }

                return DEFAULT_SPEED;
            }

            /// <summary>
            /// Tries to find the LOCALIZED MOVE SPEED STRING based on the int provided in the UI/API - returns default if it can't be found
            /// </summary>
            /// <param name="moveSpeed"></param>
            /// <returns></returns>
            public static string GetLocID(int moveSpeed) {
                // Loads the table the same way as GetGridSpeed; unknown IDs return DEFAULT_LOC.
                if(!_init) {
                    Init();
                }
                if(_locDict.ContainsKey(moveSpeed)) {
                    return _locDict[moveSpeed];
                }

                return DEFAULT_LOC;
            }

            static void Init() {
                // The constant is a JSON object whose "ms_json" member lists entries with "id",
                // "ms" and "lc" fields; JObject.Parse throws on text that is not a JSON object.
                string json = AISystem.Instance.GameDataProvider.GetConstant("ms_json");
                JToken root = JObject.Parse(json);
                if(root == null) {
                    return;
                }

                // _init is set before the entries are read, so once this point is reached, later
                // calls do not parse again, even if the "ms_json" member turns out to be missing.
                _init = true;

                //parse dat json

                if(root.SelectToken("ms_json") != null) {
                    JToken data = root.SelectToken("ms_json");
                    foreach(JToken token in data.Children()) {
                        // Entries without an id are skipped, and a missing "ms" or "lc" falls back
                        // to the defaults, e.g. {"id": 3} maps 3 to speed 50.
                        int id = token.SelectToken("id") != null ? token.SelectToken("id").Value<int>() : -1;
                        if(id == -1) {
                            continue;
                        }
                        int speed = token.SelectToken("ms") != null ? token.SelectToken("ms").Value<int>() : DEFAULT_SPEED;
                        string loc = token.SelectToken("lc") != null ? token.SelectToken("lc").Value<string>() : DEFAULT_LOC;

                        // Dictionary.Add throws on a repeated key, so each id must appear only
                        // once in the table.
                        _dict.Add(id, speed);
                        _locDict.Add(id, loc);
                    }
                }
            }


        }
    }
}
