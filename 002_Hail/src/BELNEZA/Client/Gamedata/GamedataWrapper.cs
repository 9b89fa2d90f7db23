/*
 * Holds the game data file's tables as fields that Newtonsoft fills by JSON name.
 * GamedataWrapper.Social and GamedataWrapper.Start declare further tables on the same class. Each
 * wrapper owns its rows and lookups, and the rest of the client reaches them through
 * GamedataManager.Instance.Gamedata. A table absent from the JSON leaves its field null, which is
 * why the bot lookup checks BotBehaviours before use.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	/// <summary>
	/// Every game data table, each read from the JSON array of the same name in the game data
	/// file. Localization is filled from the language file.
	/// </summary>
	public partial class GamedataWrapper
	{
		[JsonProperty("constants")]
		public ConstantsWrapper Constants;
		[JsonProperty("cards")]
		public CardWrapper Cards;
		[JsonProperty("units")]
		public UnitWrapper Units;
		[JsonProperty("programs")]
		public ProgramWrapper Programs;
		[JsonProperty("layouts")]
		public LayoutWrapper Layouts;
		[JsonProperty("battle_modes")]
		public BattleModesWrapper BattleModes;
		[JsonProperty("fte_battles")]
		public FTEBattleWrapper FTEBattles;
		/// <summary>
		/// Stays null when the data has no bot_behaviours array. GetBotData then returns a default
		/// AIBotBehaviourData.
		/// </summary>
		[JsonProperty("bot_behaviours")]
		public BotBehaviourWrapper BotBehaviours;
		[JsonProperty("pvp_decks")]
		public PvpDecksDataWrapper PvpDecksData;
		[JsonProperty("pvp_emotes")]
		public PvPEmotesWrapper PvPEmotesData;
		[JsonProperty("card_level_requirements")]
		public CardLevelRequirementsDataWrapper CardLevelRequirements;
		[JsonProperty("card_cost_requirements")]
		public CardCostRequirementsDataWrapper CardCostRequirements;
		[JsonProperty("card_upgrade_xp")]
		public CardUpgradeXpDataWrapper CardUpgradeXp;
		[JsonProperty("tournaments")]
		public TournamentWrapper TournamentData;
		[JsonProperty("guild_experience")]
		public GuildExperienceDataWrapper GuildExperience;
		[JsonProperty("guild_perks")]
		public GuildPerksDataWrapper GuildPerks;
		/// <summary>
		/// Read with the same wrapper type as Localization.
		/// </summary>
		[JsonProperty("guild_locations")]
		public LocalizationWrapper GuildLocations;
		[JsonProperty("donation_rewards")]
		public DonationRewardsDataWrapper DonationRewards;
		[JsonProperty("live_ops_events")]
		public LiveOpsEventDataWrapper LiveOpsEvents;
		[JsonProperty("live_ops_events_rewards")]
		public LiveOpsEventRewardDataWrapper LiveOpsEventsRewards;
		[JsonProperty("evolution")]
		public EvolutionWrapper Evolution;
		[JsonProperty("catalog")]
		public CatalogWrapper Catalog;
		[JsonProperty("telemetry")]
		public TelemetryWrapper Telemetry;
		[JsonProperty("event_info")]
		public EventInfoWrapper EventInfo;
		[JsonProperty("item_types")]
		public ItemTypesWrapper ItemTypes;
		[JsonProperty("feature_unlock")]
		public FeatureUnlockWrapper FeatureUnlock;
		[JsonProperty("localization")]
		public LocalizationWrapper Localization;
	}
}
