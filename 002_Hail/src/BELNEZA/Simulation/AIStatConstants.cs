/*
 * Defines the lowercase string keys for AI unit stats and flags as public constants, grouped
 * roughly by kind: identity and flags, movement and timing, health and attack, damage, spawned
 * units, levels and transformation, status durations, knockback, and special behaviors. The class
 * holds no logic and no state; it only names the values so that other code can refer to a key by
 * symbol. Because each member is const, its value is substituted into referencing code at compile
 * time, so a changed value reaches other assemblies only when they are rebuilt, and the names can
 * serve as switch case labels.
 */
namespace BELNEZA.Simulation
{
	public static class AIStatConstants
	{
		/// <summary>
		/// No two constants here share a value, so any two names compare unequal as strings. A new
		/// key has to be checked against the whole class, not only its own block, because similar
		/// values such as sst, dst and zst sit in different blocks.
		/// </summary>
		public const string ID					= "id";
		public const string PROGRAM				= "pro";
		public const string GROWTH				= "gro";

		public const string SPECIAL_IDENTIFIER	= "bsi";
		
		public const string DISTANCE_Y_ONLY		= "dyo";
		
		public const string TARGET_FRIENDLY		= "btf";
		public const string AGENT_TYPE			= "bat";
		public const string TARGET_TYPE			= "btg";
		public const string NOT_TARGETTABLE		= "bnt";
		public const string NOT_DAMAGEABLE		= "bnd";
		public const string NOT_TRANSFORMABLE	= "bnf";
		public const string STATIONARY			= "bst";
		public const string PROJECTILE_TYPE		= "bpt";
		public const string MOVEMENT_TYPE		= "bmv";
		public const string SPAWN_FROM_BASE		= "bsk";
		public const string CAN_PUSH			= "bcp";
		public const string CANNOT_BOOST		= "bcb";
		public const string CAN_TARGET_STEALTH	= "bts";

		public const string ATTACK_ORIGIN_ON_SELF		= "hao";
		public const string DIE_ON_ATTACK				= "hda";
		public const string USE_SELF_PROJECTILE			= "hsp";
		public const string ALWAYS_FACE_PLAYER			= "hfd";
		public const string PREFAB_CONFIG				= "hde";
		public const string DIAGONAL_KNOCKBACK			= "hdk";

		/// <summary>
		/// All twenty keys in this block begin with s, but that letter does not mark the block:
		/// sumlv, sumct, savesplash and the SPECIAL_BEHAVIOR_ keys begin with s too.
		/// </summary>
		public const string MOVE_SPEED				= "sms";
		public const string CHARGE_MOVE_SPEED		= "scs";
		public const string STEALTH_MOVE_SPEED		= "sss";
		public const string WEIGHT					= "swt";
		public const string SIZE					= "ssz";
		public const string BUILDING_SIZE			= "sbs";
		public const string DEPLOY_TIME				= "sdt";
		public const string SPAWN_TIME				= "sds";
		public const string SPELL_TIME				= "spt";
		public const string SPELL_END_TIME			= "set";
		public const string CHARGE_TIME				= "sch";
		public const string STEALTH_TIME			= "sst";
		public const string CUSTOM_TIME				= "sct";
		public const string LIFE_TIME				= "slt";
		public const string INSTANT_LIFE_TIME		= "sit";
		public const string SHIELD_RECHARGE_TIME	= "ssr";
		public const string REMOVE_TIME				= "srt";
		public const string DESTROY_TIME			= "sxt";
		public const string WINDUP_TIME				= "swu";
		public const string ENERGY_GENERATION_TIME	= "seg";

		public const string HEALTH					= "hhp";
		public const string SHIELD					= "hsh";
		public const string DRAIN					= "hdr";
		public const string HIT_SPEED				= "hhs";
		public const string SIGHT					= "hsi";
		public const string RANGE					= "hrn";
		public const string SPLASH_DIAMETER			= "hsd";
		public const string PROJECTILE_SPEED		= "hps";
		public const string TRAJECTORY				= "hpt";
		public const string CAN_JUMP_RIVER			= "hjm";
		public const string SCAN_PREVIOUS_HORDE_AGENT_ATTACK	= "hha";
		/// <summary>
		/// These four passive keys, like the four after TAILWIND_DIAMETER, are spelled-out strings
		/// rather than three-letter codes, so key length varies across the class.
		/// </summary>
		public const string PASSIVE_DAMAGE			= "passdmg";
		public const string PASSIVE_KNOCKBACK		= "passkb";
		public const string PASSIVE_DAMAGE_TARGET_TYPE		= "passtarg";
		public const string PASSIVE_DAMAGE_DIAMETER			= "passdia";
		public const string TAILWIND_DIAMETER		= "htw";

		public const string SAVE_SPLASH_TARGETS		= "savesplash";
		public const string SEPARATE_KNOCKBACK		= "kbsep";
		public const string SPAWN_CUSTOM_ON_ATTACK_POS		= "spawnattackpos";
		public const string SPLASH_SCHEDULE			= "splashsched";

		public const string DAMAGE_CURVE			= "dcv";
		public const string DAMAGE					= "dbd";
		public const string TARGET_COUNT			= "dtc";
		public const string SEPARATE_DAMAGE_ORDERS	= "ddt";
		public const string DAMAGE_FIELD_OF_VIEW	= "dfv";
		public const string DIVIDE_DAMAGE_TARGETS	= "ddv";
		public const string MAX_DAMAGE				= "dmd";
		public const string CROWN_TOWER_DAMAGE		= "dct";
		public const string CHARGE_DAMAGE			= "dcd";
		public const string STEALTH_DAMAGE			= "dst";
		public const string CHARGE_CROWN_TOWER_DAMAGE	= "dcc";
		public const string MOVE_DAMAGE				= "hdc";
		public const string DAMAGE_MULT_TICK_COUNT	= "dmc";
		
		/// <summary>
		/// The death and spawn damage trios pair up by position: ddd with dsd, xtd with ytd, and
		/// ddi with dsi.
		/// </summary>
		public const string DEATH_DAMAGE					= "ddd";
		public const string DEATH_TURRET_DAMAGE				= "xtd";
		public const string DEATH_DAMAGE_SPLASH_DIAMETER	= "ddi";
		
		public const string SPAWN_DAMAGE					= "dsd";
		public const string SPAWN_TURRET_DAMAGE				= "ytd";
		public const string SPAWN_DAMAGE_SPLASH_DIAMETER	= "dsi";
		
		/// <summary>
		/// The four spawned-unit groups below line up role by role, so the first letter alone picks
		/// the group: the count key is wpc, vpc, upc or rpc, and the level offset key is wlo, vlo,
		/// ulo or rlo. Only the SPAWN_ group has frequency and frame offset keys, wsf and wfo.
		/// </summary>
		public const string SPAWN_UNIT					= "wpn";
		public const string SPAWN_LAYOUT				= "wpl";
		public const string SPAWN_COUNT					= "wpc";
		public const string SPAWN_LEVEL_OFFSET			= "wlo";
		public const string SPAWN_ACT_DELAY				= "wdt";
		public const string SPAWN_DEPLOY_TIME			= "wdd";
		public const string SPAWN_FREQUENCY				= "wsf";
		public const string SPAWN_FRAME_OFFSET			= "wfo";
		public const string DEATH_SPAWN_UNIT			= "vpn";
		public const string DEATH_SPAWN_LAYOUT			= "vpl";
		public const string DEATH_SPAWN_COUNT			= "vpc";
		public const string DEATH_SPAWN_LEVEL_OFFSET	= "vlo";
		public const string DEATH_SPAWN_ACT_DELAY		= "vdt";
		public const string DEATH_SPAWN_DEPLOY_TIME		= "vdd";
		public const string SPAWN_SPAWN_UNIT			= "upn";
		public const string SPAWN_SPAWN_LAYOUT			= "upl";
		public const string SPAWN_SPAWN_COUNT			= "upc";
		public const string SPAWN_SPAWN_LEVEL_OFFSET	= "ulo";
		public const string SPAWN_SPAWN_ACT_DELAY		= "udt";
		public const string SPAWN_SPAWN_DEPLOY_TIME		= "udd";
		public const string CUSTOM_SPAWN_UNIT			= "rpn";
		public const string CUSTOM_SPAWN_LAYOUT			= "rpl";
		public const string CUSTOM_SPAWN_COUNT			= "rpc";
		public const string CUSTOM_SPAWN_LEVEL_OFFSET	= "rlo";
		public const string CUSTOM_SPAWN_ACT_DELAY		= "rdt";
		public const string CUSTOM_SPAWN_DEPLOY_TIME	= "rdd";
		
		public const string LEVEL_COMMON					= "lcm";
		public const string LEVEL_RARE						= "lrr";
		public const string LEVEL_EPIC						= "lep";
		public const string LEVEL_LEGENDARY					= "lle";
		/// <summary>
		/// The transformation unit and level offset keys end like the spawn ones, with tpn beside
		/// wpn and tlo beside wlo.
		/// </summary>
		public const string TRANSFORMATION_UNIT				= "tpn";
		public const string TRANSFORMATION_LEVEL_OFFSET		= "tlo";
		public const string TRANSFORMATION_DURATION			= "tdu";
		public const string TRANSFORMATION_DIAMETER			= "tdi";
		public const string TRANSFORMATION_SCHEDULE			= "tsc";

		public const string FREEZE_DURATION					= "zfd";
		public const string STUN_DURATION					= "zsd";
		public const string SLOW_DURATION					= "zsl";
		public const string BOOST_DURATION					= "zbo";
		public const string IMMUNE_DURATION					= "zim";
		public const string STONE_DURATION					= "zst";
		public const string WEB_DURATION					= "actwebdur";

		/// <summary>
		/// Each combo key is its plain duration key plus a suffix: c for the six z keys, as zfd
		/// becomes zfdc, and cb for web, as actwebdur becomes actwebdurcb.
		/// </summary>
		public const string FREEZE_DURATION_COMBO			= "zfdc";
		public const string STUN_DURATION_COMBO				= "zsdc";
		public const string SLOW_DURATION_COMBO				= "zslc";
		public const string BOOST_DURATION_COMBO			= "zboc";
		public const string IMMUNE_DURATION_COMBO			= "zimc";
		public const string STONE_DURATION_COMBO			= "zstc";
		public const string WEB_DURATION_COMBO				= "actwebdurcb";

		/// <summary>
		/// Spawn and death durations reuse the last two letters of the plain key with y or x in
		/// front, as zfd, yfd and xfd for freeze; web has no spawn or death key.
		/// </summary>
		public const string SPAWN_FREEZE_DURATION			= "yfd";
		public const string SPAWN_STUN_DURATION				= "ysd";
		public const string SPAWN_SLOW_DURATION				= "ysl";
		public const string SPAWN_BOOST_DURATION			= "ybo";
		public const string SPAWN_IMMUNE_DURATION			= "yim";
		public const string SPAWN_STONE_DURATION			= "yst";
		public const string DEATH_FREEZE_DURATION			= "xfd";
		public const string DEATH_STUN_DURATION				= "xsd";
		public const string DEATH_SLOW_DURATION				= "xsl";
		public const string DEATH_BOOST_DURATION			= "xbo";
		public const string DEATH_IMMUNE_DURATION			= "xim";
		public const string DEATH_STONE_DURATION			= "xst";
		
		public const string SUMMON_LEVEL					= "sumlv";
		public const string SUMMON_COUNT					= "sumct";

		public const string KNOCKBACK_FORCE					= "zkf";
		public const string KNOCKBACK_DECAY					= "zkd";
		
		/// <summary>
		/// Knockback follows the same letter pattern: zkf, ykf and xkf for force, and zkd, ykd and
		/// xkd for decay.
		/// </summary>
		public const string SPAWN_KNOCKBACK_FORCE			= "ykf";
		public const string SPAWN_KNOCKBACK_DECAY			= "ykd";
		public const string DEATH_KNOCKBACK_FORCE			= "xkf";
		public const string DEATH_KNOCKBACK_DECAY			= "xkd";

		public const string DAMAGE_PER_SECOND				= "dps";

		public const string SPECIAL_BEHAVIOR_SPAWN			= "sps";
		public const string SPECIAL_BEHAVIOR_ACT			= "spa";
		public const string SPECIAL_BEHAVIOR_DEATH			= "spd";
	}
}
