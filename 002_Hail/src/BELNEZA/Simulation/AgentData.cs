/*
 * Holds the tuning values for one simulated agent, read from short JSON keys, and builds per-card,
 * per-level instances from them. Each distinct JSON text is deserialized once into a template kept
 * in a static pool keyed by that exact string. CreateAgent fetches or creates the template, clones
 * it so the pooled copy is never changed, stamps the card id and level on the clone, then hands it
 * to AgentUtility for the level step and damage-curve parsing. CreateMultipleOfAgent and
 * CreateMultiplesOfAgents repeat that for each requested count, and the three wait-tick helpers
 * turn HitSpeed into whole ticks for an attack.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using BELNEZA.Keystone;

namespace BELNEZA.Simulation {
	/// <summary>
	/// Plain data holder with public fields and no checks on their values; most numeric fields are
	/// SafeInt read through SafeIntJsonConverter, and some flags stay plain int. A field added here
	/// must also be added to Clone, or instances built by CreateAgent will hold the type's default
	/// instead of the value from the JSON.
	/// </summary>
	public class AgentData {
		/// <summary>
		/// Parameterless constructor used by Clone and available to Json.NET for deserialization;
		/// the field initializers give every list a new empty instance and every string the empty
		/// string.
		/// </summary>
		public AgentData() {

		}
		/// <summary>
		/// Cache of deserialized templates keyed by the full JSON text and shared by every caller
		/// in the process. Two texts that differ only in whitespace or key order get separate
		/// entries. A text that failed to parse is stored with a null value and is not parsed
		/// again. Nothing in this class removes entries.
		/// </summary>
		private static Dictionary<string, AgentData> AgentDataPool = new Dictionary<string, AgentData> ();
		[JsonProperty (PropertyName = "id")]
		public string DataID = string.Empty;
		[JsonProperty (PropertyName = "gro")]
		public string GrowthFormula = string.Empty;
		[JsonProperty (PropertyName = "pro")]
		public string ProgramID = string.Empty;
		/// <summary>
		/// CardID and the five SafeInt fields below it are excluded from JSON; CreateAgent sets
		/// CardID and Level on each clone, while CardType, Slot, SpawnX and SpawnY are only copied
		/// by Clone within this class.
		/// </summary>
		[JsonIgnore]
		public string CardID = string.Empty;
		/// <summary>
		/// Json.NET skips a JsonIgnore member entirely, so the converter attribute on these ignored
		/// fields takes no part in reading or writing.
		/// </summary>
		[JsonIgnore][JsonConverter(typeof(SafeIntJsonConverter))]
		public SafeInt CardType;
		[JsonIgnore][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt Level;
		[JsonIgnore][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt Slot;
		[JsonIgnore][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnX;
		[JsonIgnore][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnY;
		/// <summary>
		/// A key missing from the JSON leaves a SafeInt field like this one at SafeInt's default
		/// value.
		/// </summary>
		[JsonProperty (PropertyName = "dyo")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt DistanceYOnly;
		/// <summary>
		/// Plain int flags such as this one start at 0, so an absent key reads as 0.
		/// </summary>
		[JsonProperty (PropertyName = "btf")]
		public int TargetFriendly = 0;
		[JsonProperty (PropertyName = "bnt")]
		public int NotTargettable = 0;
		[JsonProperty (PropertyName = "bnd")]
		public int NotDamageable = 0;
		[JsonProperty (PropertyName = "bnf")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt NotTransformable;
		[JsonProperty (PropertyName = "bst")]
		public int Stationary = 0;
		[JsonProperty (PropertyName = "bsi")]
		public int SpecialIdentifier = 0;
		[JsonProperty (PropertyName = "bat")]
		public int AgentType = 0;
		[JsonProperty (PropertyName = "btg")]
		public int TargetType = 0;
		[JsonProperty (PropertyName = "bmv")]
		public int MoveType = 0;
		[JsonProperty (PropertyName = "bpt")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt ProjectileType;
		[JsonProperty (PropertyName = "bsk")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnFromBase;
		/// <summary>
		/// CanPush and CannotBoost are given an explicit starting value through SafeInt's
		/// conversion from int; the other SafeInt fields rely on the type's default when their key
		/// is absent.
		/// </summary>
		[JsonProperty (PropertyName = "bcp")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt CanPush = 0;
		[JsonProperty (PropertyName = "bcb")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt CannotBoost = 0;
		[JsonProperty (PropertyName = "bts")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt CanTargetStealth;
		[JsonProperty (PropertyName = "hsp")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt UseSelfProjectile;
		[JsonProperty (PropertyName = "hda")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt DieOnAttack;
		[JsonProperty (PropertyName = "hao")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt AttackOriginOnSelf;
		[JsonProperty (PropertyName = "hfd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt AlwaysFacePlayer;
		[JsonProperty (PropertyName = "hpt")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt TrajectoryMultiplier;
		[JsonProperty (PropertyName = "hde")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt PrefabConfig;
		[JsonProperty (PropertyName = "hdk")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt DiagonalKnockback;
		[JsonProperty (PropertyName = "sms")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt MoveSpeed;
		[JsonProperty (PropertyName = "scs")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt ChargeMoveSpeed;
		[JsonProperty (PropertyName = "sss")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt StealthMoveSpeed;
		[JsonProperty (PropertyName = "swt")]
		public int Weight = 0;
		[JsonProperty (PropertyName = "ssz")]
		public int Size = 0;
		[JsonProperty (PropertyName = "sbs")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt BuildingSize;
		[JsonProperty (PropertyName = "sdt")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt DeployTime;
		[JsonProperty (PropertyName = "sds")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnTime;
		[JsonProperty (PropertyName = "spt")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpellTime;
		[JsonProperty (PropertyName = "set")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpellEndTime;
		[JsonProperty (PropertyName = "sch")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt ChargeTime;
		[JsonProperty (PropertyName = "sst")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt StealthTime;
		[JsonProperty (PropertyName = "sct")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt CustomTime;
		[JsonProperty (PropertyName = "slt")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt Lifetime;
		[JsonProperty (PropertyName = "sit")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt InstantLifetime;
		[JsonProperty (PropertyName = "ssr")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt ShieldRechargeTime;
		[JsonProperty (PropertyName = "srt")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt RemoveTime;
		[JsonProperty (PropertyName = "sxt")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt DestroyTime;
		[JsonProperty (PropertyName = "swu")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt WindupTime;
		[JsonProperty (PropertyName = "seg")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt EnergyGenerationTime;
		[JsonProperty (PropertyName = "hhp")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt Health;
		[JsonProperty (PropertyName = "hsh")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt Shield;
		[JsonProperty (PropertyName = "hdr")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt Drain;
		/// <summary>
		/// Input to the three wait-tick helpers below, which divide it by 33; changing the scale of
		/// this value changes all three results.
		/// </summary>
		[JsonProperty (PropertyName = "hhs")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt HitSpeed;
		[JsonProperty (PropertyName = "hsi")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt Sight;
		[JsonProperty (PropertyName = "hrn")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt Range;
		[JsonProperty (PropertyName = "hsd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SplashDiameter;
		[JsonProperty (PropertyName = "hps")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt ProjectileSpeed;
		[JsonProperty (PropertyName = "hjm")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt CanJumpRiver;
		[JsonProperty (PropertyName = "hha")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt ScanPreviousHordeAgentAttack;
		[JsonProperty (PropertyName = "savesplash")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt UniqueSplashTargets;
		[JsonProperty (PropertyName = "spawnattackpos")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnCustomOnAttackPosition;
		[JsonProperty (PropertyName = "splashsched")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SplashSchedule;
		[JsonProperty (PropertyName = "passdmg")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt PassiveDamage;
		[JsonProperty (PropertyName = "passkb")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt PassiveKnockback;
		[JsonProperty (PropertyName = "passtarg")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt PassiveDamageTargetType;
		[JsonProperty (PropertyName = "passdia")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt PassiveDamageDiameter;
		[JsonProperty (PropertyName = "htw")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt TailwindDiameter;
		[JsonProperty (PropertyName = "kbsep")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SeparateKnockback;
		[JsonProperty (PropertyName = "dtc")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt TargetCount;
		[JsonProperty (PropertyName = "ddt")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SeparateDamageOrders;
		[JsonProperty (PropertyName = "dfv")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt DamageFieldOfView;
		[JsonProperty (PropertyName = "ddv")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt DivideDamageForTargets;
		[JsonProperty (PropertyName = "dbd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt Damage;
		[JsonProperty (PropertyName = "dmd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt MaxDamage;
		[JsonProperty (PropertyName = "dmc")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt DamageMultiplierCount;
		[JsonProperty (PropertyName = "dct")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt CrownTowerDamage;
		[JsonProperty (PropertyName = "dcd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt ChargeDamage;
		[JsonProperty (PropertyName = "dst")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt StealthDamage;
		[JsonProperty (PropertyName = "dcc")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt ChargeCrownTowerDamage;
		[JsonProperty (PropertyName = "ddd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt DeathDamage;
		[JsonProperty (PropertyName = "xtd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt DeathTurretDamage;
		[JsonProperty (PropertyName = "ddi")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt DeathDamageDiameter;
		[JsonProperty (PropertyName = "dsd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnDamage;
		[JsonProperty (PropertyName = "ytd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnTurretDamage;
		[JsonProperty (PropertyName = "dsi")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnDamageDiameter;
		[JsonProperty (PropertyName = "hdc")]
		public int MoveDamage = 0;
		[JsonProperty (PropertyName = "zkf")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt KnockbackForce;
		[JsonProperty (PropertyName = "zkd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt KnockbackDecay;
		[JsonProperty (PropertyName = "ykf")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnKnockbackForce;
		[JsonProperty (PropertyName = "ykd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnKnockbackDecay;
		[JsonProperty (PropertyName = "xkf")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt DeathKnockbackForce;
		[JsonProperty (PropertyName = "xkd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt DeathKnockbackDecay;
		/// <summary>
		/// Raw damage-curve entries from the JSON; CreateAgent passes the clone that holds them to
		/// AgentUtility.ParseDamageCurve only after the level step.
		/// </summary>
		[JsonProperty (PropertyName = "dcv")]
		public List<string> DamageCurveString = new List<string>();
		/// <summary>
		/// SpawnUnitID, SpawnLayout and SpawnCount form one spawn group; the OnDeath, OnSpawn and
		/// Custom groups below repeat the same shape, and Clone copies each group's list elements
		/// into the clone's own lists.
		/// </summary>
		[JsonProperty (PropertyName = "wpn")]
		public List<string> SpawnUnitID = new List<string>();
		[JsonProperty (PropertyName = "wpl")]
		public string SpawnLayout = string.Empty;
		[JsonProperty (PropertyName = "wpc")]
		public List<int> SpawnCount = new List<int> ();
		[JsonProperty (PropertyName = "wlo")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnLevelOffset;
		[JsonProperty (PropertyName = "wdt")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnActDelay;
		[JsonProperty (PropertyName = "wdd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnDeployDelay;
		[JsonProperty (PropertyName = "wsf")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnFrequency;
		[JsonProperty (PropertyName = "wfo")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnFrameOffset;
		[JsonProperty (PropertyName = "vpn")]
		public List<string> SpawnOnDeathUnitID = new List<string>();
		[JsonProperty (PropertyName = "vpl")]
		public string SpawnOnDeathLayout = string.Empty;
		[JsonProperty (PropertyName = "vpc")]
		public List<int> SpawnOnDeathCount = new List<int>();
		[JsonProperty (PropertyName = "vlo")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnOnDeathLevelOffset;
		[JsonProperty (PropertyName = "vdt")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnOnDeathActDelay;
		[JsonProperty (PropertyName = "vdd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnOnDeathDeployDelay;
		[JsonProperty (PropertyName = "upn")]
		public List<string> SpawnOnSpawnUnitID = new List<string>();
		[JsonProperty (PropertyName = "upl")]
		public string SpawnOnSpawnLayout = string.Empty;
		[JsonProperty (PropertyName = "upc")]
		public List<int> SpawnOnSpawnCount = new List<int>();
		[JsonProperty (PropertyName = "ulo")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnOnSpawnLevelOffset;
		[JsonProperty (PropertyName = "udt")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnOnSpawnActDelay;
		[JsonProperty (PropertyName = "udd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnOnSpawnDeployDelay;
		[JsonProperty (PropertyName = "rpn")]
		public List<string> SpawnCustomUnitID = new List<string>();
		[JsonProperty (PropertyName = "rpl")]
		public string SpawnCustomLayout = string.Empty;
		[JsonProperty (PropertyName = "rpc")]
		public List<int> SpawnCustomCount = new List<int>();
		[JsonProperty (PropertyName = "rlo")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnCustomLevelOffset;
		[JsonProperty (PropertyName = "rdt")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnCustomActDelay;
		[JsonProperty (PropertyName = "rdd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpawnCustomDeployDelay;
		[JsonProperty (PropertyName = "lcm")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt LevelCommon;
		[JsonProperty (PropertyName = "lrr")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt LevelRare;
		[JsonProperty (PropertyName = "lep")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt LevelEpic;
		[JsonProperty (PropertyName = "lle")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt LevelLegendary;
		[JsonProperty (PropertyName = "tpn")]
		public List<string> TransformationIDs = new List<string>();
		[JsonProperty (PropertyName = "tlo")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt TransformationLevelOffset;
		[JsonProperty (PropertyName = "tdu")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt TransformationDuration;
		[JsonProperty (PropertyName = "tdi")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt TransformationDiameter;
		[JsonProperty (PropertyName = "tsc")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt TransformationSchedule;
		[JsonProperty (PropertyName = "zfd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt FreezeDuration;
		[JsonProperty (PropertyName = "zsd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt StunDuration;
		[JsonProperty (PropertyName = "zsl")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SlowDuration;
		[JsonProperty (PropertyName = "zbo")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt BoostDuration;
		[JsonProperty (PropertyName = "zim")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt ImmuneDuration;
		[JsonProperty (PropertyName = "zst")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt StoneDuration;
		[JsonProperty (PropertyName = "actwebdur")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt WebDuration;
		[JsonProperty (PropertyName = "zfdc")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt FreezeDurationCombo;
		[JsonProperty (PropertyName = "zsdc")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt StunDurationCombo;
		[JsonProperty (PropertyName = "zslc")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SlowDurationCombo;
		[JsonProperty (PropertyName = "zboc")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt BoostDurationCombo;
		[JsonProperty (PropertyName = "zimc")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt ImmuneDurationCombo;
		[JsonProperty (PropertyName = "zstc")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt StoneDurationCombo;
		[JsonProperty (PropertyName = "actwebdurcb")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt WebDurationCombo;
		[JsonProperty (PropertyName = "yfd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt FreezeDurationOnSpawn;
		[JsonProperty (PropertyName = "ysd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt StunDurationOnSpawn;
		[JsonProperty (PropertyName = "ysl")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SlowDurationOnSpawn;
		[JsonProperty (PropertyName = "ybo")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt BoostDurationOnSpawn;
		[JsonProperty (PropertyName = "yim")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt ImmuneDurationOnSpawn;
		[JsonProperty (PropertyName = "yst")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt StoneDurationOnSpawn;
		[JsonProperty (PropertyName = "xfd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt FreezeDurationOnDeath;
		[JsonProperty (PropertyName = "xsd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt StunDurationOnDeath;
		[JsonProperty (PropertyName = "xsl")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SlowDurationOnDeath;
		[JsonProperty (PropertyName = "xbo")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt BoostDurationOnDeath;
		[JsonProperty (PropertyName = "xim")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt ImmuneDurationOnDeath;
		[JsonProperty (PropertyName = "xst")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt StoneDurationOnDeath;
		[JsonProperty (PropertyName = "sps")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpecialBehaviorSpawn;
		[JsonProperty (PropertyName = "spa")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpecialBehaviorAct;
		[JsonProperty (PropertyName = "spd")][JsonConverter (typeof(SafeIntJsonConverter))]
		public SafeInt SpecialBehaviorDeath;
		/// <summary>
		/// AttackLayout and DamageCurveValues are neither read from JSON nor copied by Clone, so
		/// every clone starts with them at their initializer values: the empty string and a new
		/// empty dictionary.
		/// </summary>
		[JsonIgnore]
		public string AttackLayout = string.Empty;
		[JsonIgnore]
		public Dictionary<int, int> DamageCurveValues = new Dictionary<int, int> ();
		/// <summary>
		/// Whole ticks for one full attack: HitSpeed divided by 33 and converted to int. For
		/// HitSpeed 1500 the quotient is about 45.45, giving 45.
		/// </summary>
		public int GetAttackWaitTicks () {
			return (int)(this.HitSpeed / 33);
		}
		/// <summary>
		/// First part of the attack split; together with GetAttackEndWaitTicks it divides the
		/// HitSpeed span in two, moving 100 from the end half to the start half when HitSpeed is
		/// not a multiple of 200.
		/// </summary>
		public int GetAttackStartWaitTicks () {
			int hitSpeed = (int)(this.HitSpeed);
			// Any positive remainder triggers the shift, not only 100; a negative HitSpeed gives a
			// remainder of zero or less in C# and is left unchanged.
			if ((int)this.HitSpeed % 200 > 0) {
				// A weird remainder found in HitSpeed
				hitSpeed += 100;
			}
			// The divisions run in FInt so the fraction is kept until IntValue. For HitSpeed 1100
			// the remainder is 100, so the value becomes 1200, and 1200 / 33 / 2 is about 18.18,
			// giving 18.
			return ((FInt)(hitSpeed) / 33 / 2).IntValue;
		}
		/// <summary>
		/// Mirror of GetAttackStartWaitTicks that takes 100 off instead of adding it. For HitSpeed
		/// 1100 this gives 1000 / 33 / 2, about 15.15, so 15; start 18 plus end 15 is 33, which
		/// matches GetAttackWaitTicks for 1100. For 1200 there is no shift, both halves are 18, and
		/// the sum 36 again matches.
		/// </summary>
		public int GetAttackEndWaitTicks () {
			int hitSpeed = (int)(this.HitSpeed);
			if ((int)this.HitSpeed % 200 > 0) {
				// A weird remainder found in HitSpeed
				hitSpeed -= 100;
			}
			return ((FInt)(hitSpeed) / 33 / 2).IntValue;
		}
		/// <summary>
		/// Parses a JSON text into a template and records it in AgentDataPool. It returns the
		/// parsed object only the first time a given text is seen.
		/// </summary>
		public static AgentData CreateAgentData (string json) {
			// A repeat call with a text already in the pool returns null rather than the pooled
			// entry, which is why CreateAgent reads the pool itself before calling here. A null
			// json makes Dictionary.ContainsKey throw ArgumentNullException.
			if (!AgentDataPool.ContainsKey (json)) {
                AgentData agentData = null;
                try
                {
                    // Any exception from parsing or from a converter is swallowed and leaves
                    // agentData null.
                    agentData = JsonConvert.DeserializeObject<AgentData> (json);
                }
                catch (System.Exception)
                {
                    
                }
				// The entry is stored even when agentData is null, so a text that failed to parse
				// makes CreateAgent return null on every later call without another parse attempt.
				AgentDataPool.Add (json, agentData);
				return agentData;
			} else {
				return null;
			}
		}
		/// <summary>
		/// Builds one ready-to-use instance for a card at a level. The steps are: look up or create
		/// the pooled template, clone it, set CardID and Level, apply
		/// AgentUtility.GetAgentDataForLevel, then parse the damage curve. It returns null when the
		/// JSON could not be parsed.
		/// </summary>
		public static AgentData CreateAgent (string cardID, int level, string json) {
			AgentData agentData = null;
			// This pool check has to come first, because CreateAgentData returns null for a text
			// that is already pooled.
			if (AgentDataPool.ContainsKey (json)) {
				agentData = AgentDataPool [json];
			} else {
				agentData = AgentData.CreateAgentData (json);
			}
			// Cloning keeps the pooled template unchanged, so the card id, level and level step of
			// one call never reach another caller's instance built from the same JSON.
			AgentData agentDataClone = agentData != null ? AgentData.Clone (agentData) : null;
			if (agentDataClone != null) {
				agentDataClone.CardID = cardID;
				// Level has to be set before GetAgentDataForLevel receives the clone. That call's
				// return value replaces agentDataClone, so the damage-curve step and the caller
				// both get whatever instance it returns.
				agentDataClone.Level = level;
				agentDataClone = AgentUtility.GetAgentDataForLevel (agentDataClone);
				// The damage curve is parsed on the instance returned by the level step, after
				// Level has been applied.
				AgentUtility.ParseDamageCurve (agentDataClone);
			}
			return agentDataClone;
		}
		/// <summary>
		/// Calls CreateAgent count times, so the list holds separate clones that can be changed
		/// independently. A count of 0 or less gives an empty list, and JSON that fails to parse
		/// gives count null entries.
		/// </summary>
		public static List<AgentData> CreateMultipleOfAgent (string cardID, int level, string json, int count) {
			List<AgentData> agentList = new List<AgentData> ();
			for (int i = 0; i < count; ++i) {
				agentList.Add (AgentData.CreateAgent (cardID, level, json));
			}
			return agentList;
		}
		/// <summary>
		/// Expands parallel lists of JSON texts and counts into one flat list, in the order of
		/// jsons. Both lists must be non-null.
		/// </summary>
		public static List<AgentData> CreateMultiplesOfAgents (string cardID, int level, List<string> jsons, List<int> counts) {
			List<AgentData> agentList = new List<AgentData> ();
			// Counts pair with jsons by index; a missing count means one instance, and counts
			// beyond the length of jsons are ignored. For jsons [a, b, c] and counts [2] the
			// result is two of a, one of b and one of c, which makes four entries.
			for (int j = 0; j < jsons.Count; ++j) {
				int count = 1;
				if (counts.Count > j) {
					count = counts[j];
				}
				agentList.AddRange(AgentData.CreateMultipleOfAgent(cardID, level, jsons[j], count));
			}
			return agentList;
		}
		/// <summary>
		/// Builds a new instance by copying the members of agentData one by one; agentData must be
		/// non-null. Strings, ints and SafeInt fields are assigned directly, while each list is
		/// copied element by element with AddRange into the clone's own list, which started empty
		/// from the field initializer. AddRange throws if a source list is null.
		/// </summary>
		public static AgentData Clone (AgentData agentData) {
			AgentData clonedData = new AgentData ();
			clonedData.DataID = agentData.DataID;
			clonedData.GrowthFormula = agentData.GrowthFormula;
			clonedData.ProgramID = agentData.ProgramID;
			clonedData.CardID = agentData.CardID;
			clonedData.CardType = agentData.CardType;
			clonedData.Level = agentData.Level;
			clonedData.Slot = agentData.Slot;
			clonedData.SpawnX = agentData.SpawnX;
			clonedData.SpawnY = agentData.SpawnY;
			clonedData.DistanceYOnly = agentData.DistanceYOnly;
			clonedData.TargetFriendly = agentData.TargetFriendly;
			clonedData.NotTargettable = agentData.NotTargettable;
			clonedData.NotDamageable = agentData.NotDamageable;
			clonedData.NotTransformable = agentData.NotTransformable;
			clonedData.Stationary = agentData.Stationary;
			clonedData.SpecialIdentifier = agentData.SpecialIdentifier;
			clonedData.AgentType = agentData.AgentType;
			clonedData.TargetType = agentData.TargetType;
			clonedData.MoveType = agentData.MoveType;
			clonedData.ProjectileType = agentData.ProjectileType;
			clonedData.SpawnFromBase = agentData.SpawnFromBase;
			clonedData.CanPush = agentData.CanPush;
			clonedData.CannotBoost = agentData.CannotBoost;
			clonedData.CanTargetStealth = agentData.CanTargetStealth;
			clonedData.UseSelfProjectile = agentData.UseSelfProjectile;
			clonedData.DieOnAttack = agentData.DieOnAttack;
			clonedData.AttackOriginOnSelf = agentData.AttackOriginOnSelf;
			clonedData.AlwaysFacePlayer = agentData.AlwaysFacePlayer;
			clonedData.TrajectoryMultiplier = agentData.TrajectoryMultiplier;
			clonedData.PrefabConfig = agentData.PrefabConfig;
			clonedData.DiagonalKnockback = agentData.DiagonalKnockback;
			clonedData.MoveSpeed = agentData.MoveSpeed;
			clonedData.ChargeMoveSpeed = agentData.ChargeMoveSpeed;
			clonedData.StealthMoveSpeed = agentData.StealthMoveSpeed;
			clonedData.Weight = agentData.Weight;
			clonedData.Size = agentData.Size;
			clonedData.BuildingSize = agentData.BuildingSize;
			clonedData.DeployTime = agentData.DeployTime;
			clonedData.SpawnTime = agentData.SpawnTime;
			clonedData.SpellTime = agentData.SpellTime;
			clonedData.SpellEndTime = agentData.SpellEndTime;
			clonedData.ChargeTime = agentData.ChargeTime;
			clonedData.StealthTime = agentData.StealthTime;
			clonedData.CustomTime = agentData.CustomTime;
			clonedData.Lifetime = agentData.Lifetime;
			clonedData.InstantLifetime = agentData.InstantLifetime;
			clonedData.ShieldRechargeTime = agentData.ShieldRechargeTime;
			clonedData.RemoveTime = agentData.RemoveTime;
			clonedData.DestroyTime = agentData.DestroyTime;
			clonedData.WindupTime = agentData.WindupTime;
			clonedData.EnergyGenerationTime = agentData.EnergyGenerationTime;
			clonedData.Health = agentData.Health;
			clonedData.Shield = agentData.Shield;
			clonedData.Drain = agentData.Drain;
			clonedData.HitSpeed = agentData.HitSpeed;
			clonedData.Sight = agentData.Sight;
			clonedData.Range = agentData.Range;
			clonedData.SplashDiameter = agentData.SplashDiameter;
			clonedData.ProjectileSpeed = agentData.ProjectileSpeed;
			clonedData.CanJumpRiver = agentData.CanJumpRiver;
			clonedData.ScanPreviousHordeAgentAttack = agentData.ScanPreviousHordeAgentAttack;
			clonedData.UniqueSplashTargets = agentData.UniqueSplashTargets;
			clonedData.SpawnCustomOnAttackPosition = agentData.SpawnCustomOnAttackPosition;
			// The clone and the template never share a list instance, so later changes to the
			// clone's lists leave the pooled template as it was.
			clonedData.DamageCurveString.AddRange (agentData.DamageCurveString);
			clonedData.TargetCount = agentData.TargetCount;
			clonedData.SeparateDamageOrders = agentData.SeparateDamageOrders;
			clonedData.DamageFieldOfView = agentData.DamageFieldOfView;
			clonedData.DivideDamageForTargets = agentData.DivideDamageForTargets;
			clonedData.TailwindDiameter = agentData.TailwindDiameter;
			clonedData.PassiveDamage = agentData.PassiveDamage;
			clonedData.PassiveKnockback = agentData.PassiveKnockback;
			clonedData.PassiveDamageTargetType = agentData.PassiveDamageTargetType;
			clonedData.PassiveDamageDiameter = agentData.PassiveDamageDiameter;
			clonedData.SeparateKnockback = agentData.SeparateKnockback;
			clonedData.SplashSchedule = agentData.SplashSchedule;
			clonedData.Damage = agentData.Damage;
			clonedData.StealthDamage = agentData.StealthDamage;
			clonedData.MaxDamage = agentData.MaxDamage;
			clonedData.DamageMultiplierCount = agentData.DamageMultiplierCount;
			clonedData.CrownTowerDamage = agentData.CrownTowerDamage;
			clonedData.ChargeDamage = agentData.ChargeDamage;
			clonedData.ChargeCrownTowerDamage = agentData.ChargeCrownTowerDamage;
			clonedData.DeathDamage = agentData.DeathDamage;
			clonedData.DeathTurretDamage = agentData.DeathTurretDamage;
			clonedData.DeathDamageDiameter = agentData.DeathDamageDiameter;
			clonedData.SpawnDamage = agentData.SpawnDamage;
			clonedData.SpawnTurretDamage = agentData.SpawnTurretDamage;
			clonedData.SpawnDamageDiameter = agentData.SpawnDamageDiameter;
			clonedData.MoveDamage = agentData.MoveDamage;
			clonedData.KnockbackForce = agentData.KnockbackForce;
			clonedData.KnockbackDecay = agentData.KnockbackDecay;
			clonedData.SpawnKnockbackForce = agentData.SpawnKnockbackForce;
			clonedData.SpawnKnockbackDecay = agentData.SpawnKnockbackDecay;
			clonedData.DeathKnockbackForce = agentData.DeathKnockbackForce;
			clonedData.DeathKnockbackDecay = agentData.DeathKnockbackDecay;
			clonedData.SpawnUnitID.AddRange (agentData.SpawnUnitID);
			clonedData.SpawnLayout = agentData.SpawnLayout;
			clonedData.SpawnCount.AddRange (agentData.SpawnCount);
			clonedData.SpawnLevelOffset = agentData.SpawnLevelOffset;
			clonedData.SpawnActDelay = agentData.SpawnActDelay;
			clonedData.SpawnDeployDelay = agentData.SpawnDeployDelay;
			clonedData.SpawnFrequency = agentData.SpawnFrequency;
			clonedData.SpawnFrameOffset = agentData.SpawnFrameOffset;
			clonedData.SpawnOnDeathUnitID.AddRange (agentData.SpawnOnDeathUnitID);
			clonedData.SpawnOnDeathLayout = agentData.SpawnOnDeathLayout;
			clonedData.SpawnOnDeathCount.AddRange (agentData.SpawnOnDeathCount);
			clonedData.SpawnOnDeathLevelOffset = agentData.SpawnOnDeathLevelOffset;
			clonedData.SpawnOnDeathActDelay = agentData.SpawnOnDeathActDelay;
			clonedData.SpawnOnDeathDeployDelay = agentData.SpawnOnDeathDeployDelay;
			clonedData.SpawnOnSpawnUnitID.AddRange (agentData.SpawnOnSpawnUnitID);
			clonedData.SpawnOnSpawnLayout = agentData.SpawnOnSpawnLayout;
			clonedData.SpawnOnSpawnCount.AddRange (agentData.SpawnOnSpawnCount);
			clonedData.SpawnOnSpawnLevelOffset = agentData.SpawnOnSpawnLevelOffset;
			clonedData.SpawnOnSpawnActDelay = agentData.SpawnOnSpawnActDelay;
			clonedData.SpawnOnSpawnDeployDelay = agentData.SpawnOnSpawnDeployDelay;
			clonedData.SpawnCustomUnitID.AddRange (agentData.SpawnCustomUnitID);
			clonedData.SpawnCustomLayout = agentData.SpawnCustomLayout;
			clonedData.SpawnCustomCount.AddRange (agentData.SpawnCustomCount);
			clonedData.SpawnCustomLevelOffset = agentData.SpawnCustomLevelOffset;
			clonedData.SpawnCustomActDelay = agentData.SpawnCustomActDelay;
			clonedData.SpawnCustomDeployDelay = agentData.SpawnCustomDeployDelay;
			clonedData.LevelCommon = agentData.LevelCommon;
			clonedData.LevelRare = agentData.LevelRare;
			clonedData.LevelEpic = agentData.LevelEpic;
			clonedData.LevelLegendary = agentData.LevelLegendary;
			// TransformationIDs follows the same AddRange copy as the spawn lists, so the clone
			// gets its own list holding the template's ids.
			clonedData.TransformationIDs.AddRange (agentData.TransformationIDs);
			clonedData.TransformationLevelOffset = agentData.TransformationLevelOffset;
			clonedData.TransformationDuration = agentData.TransformationDuration;
			clonedData.TransformationDiameter = agentData.TransformationDiameter;
			clonedData.TransformationSchedule = agentData.TransformationSchedule;
			clonedData.FreezeDuration = agentData.FreezeDuration;
			clonedData.StunDuration = agentData.StunDuration;
			clonedData.SlowDuration = agentData.SlowDuration;
			clonedData.BoostDuration = agentData.BoostDuration;
			clonedData.ImmuneDuration = agentData.ImmuneDuration;
			clonedData.StoneDuration = agentData.StoneDuration;
			clonedData.WebDuration = agentData.WebDuration;
			clonedData.FreezeDurationCombo = agentData.FreezeDurationCombo;
			clonedData.StunDurationCombo = agentData.StunDurationCombo;
			clonedData.SlowDurationCombo = agentData.SlowDurationCombo;
			clonedData.BoostDurationCombo = agentData.BoostDurationCombo;
			clonedData.ImmuneDurationCombo = agentData.ImmuneDurationCombo;
			clonedData.StoneDurationCombo = agentData.StoneDurationCombo;
			clonedData.WebDurationCombo = agentData.WebDurationCombo;
			clonedData.FreezeDurationOnSpawn = agentData.FreezeDurationOnSpawn;
			clonedData.StunDurationOnSpawn = agentData.StunDurationOnSpawn;
			clonedData.SlowDurationOnSpawn = agentData.SlowDurationOnSpawn;
			clonedData.BoostDurationOnSpawn = agentData.BoostDurationOnSpawn;
			clonedData.ImmuneDurationOnSpawn = agentData.ImmuneDurationOnSpawn;
			clonedData.StoneDurationOnSpawn = agentData.StoneDurationOnSpawn;
			clonedData.FreezeDurationOnDeath = agentData.FreezeDurationOnDeath;
			clonedData.StunDurationOnDeath = agentData.StunDurationOnDeath;
			clonedData.SlowDurationOnDeath = agentData.SlowDurationOnDeath;
			clonedData.BoostDurationOnDeath = agentData.BoostDurationOnDeath;
			clonedData.ImmuneDurationOnDeath = agentData.ImmuneDurationOnDeath;
			clonedData.StoneDurationOnDeath = agentData.StoneDurationOnDeath;
			clonedData.SpecialBehaviorSpawn = agentData.SpecialBehaviorSpawn;
			clonedData.SpecialBehaviorAct = agentData.SpecialBehaviorAct;
			clonedData.SpecialBehaviorDeath = agentData.SpecialBehaviorDeath;
			// The returned object has not been through the level step or damage-curve parsing;
			// CreateAgent performs those steps after setting CardID and Level on it.
			return clonedData;
		}
	}
}
