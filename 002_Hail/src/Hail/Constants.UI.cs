/*
 * Collects the asset paths, bare asset names, name prefixes and rich-text format strings for the
 * UI as compile-time constants on the partial Constants class. Most paths start from HAIL_DIR and
 * are built by const string concatenation, either through a section directory constant or by
 * repeating HAIL_DIR plus a literal folder name. Bare names and prefixes carry no directory, so
 * callers must combine them with a root or directory themselves. Because const values are copied
 * into every compiled caller, changing one only takes effect in code that is rebuilt against it.
 * Nothing here holds state or needs any call order.
 */
using UnityEngine;

namespace Hail
{
	public partial class Constants
	{
		/// <summary>
		/// Ends with a slash, so a name appended to it lands inside this folder; it shares no text
		/// with the HAIL_DIR paths.
		/// </summary>
		public const string UI_BUNDLE = "ui_bundle/";

		/// <summary>
		/// A .NET custom date pattern of ten digits: four for the year, then two each for month,
		/// day and 24-hour hour, with no separators and no minutes, so text in this shape carries
		/// hour precision at most.
		/// </summary>
		public const string TIME_FORMAT_RELEASE_DATE = "yyyyMMddHH";
		
		// base dirs
		public const string UI_DIR = "Hail/";
		/// <summary>
		/// Root for the paths built below. UI_DIR holds the same text, but the paths in this class
		/// are built from HAIL_DIR, so changing UI_DIR alone moves none of them.
		/// </summary>
		public const string HAIL_DIR = "Hail/";
		/// <summary>
		/// Resolves to "Hail/Loading/"; the loading views, blockers and throbbers further down
		/// append their asset names to it.
		/// </summary>
		public const string UI_LOADING_DIR = HAIL_DIR + "Loading/";
		
		/// <summary>
		/// The leading number is part of the folder name itself, so this resolves to
		/// "Hail/0.0_Global/".
		/// </summary>
		public const string GLOBAL_DIR = HAIL_DIR + "0.0_Global/";
		
		public const string BATTLE_DIR = HAIL_DIR + "1.0_Battle/";
		/// <summary>
		/// Written from HAIL_DIR plus a literal, so it equals BATTLE_DIR + "Indicators/". The
		/// aggro, drop zone and spawn timer paths are built as BATTLE_DIR + "Indicators/...", not
		/// from this constant, so both spellings must be changed together if the folder moves.
		/// </summary>
		public const string BATTLE_INDICATORS_DIR = HAIL_DIR + "1.0_Battle/Indicators/";
		/// <summary>
		/// The emote layer and button paths further down are built from this constant, e.g.
		/// EMOTES_BUTTON_ICON resolves to "Hail/1.0_Battle/Emotes/BtnEmoteIcon".
		/// </summary>
		public const string EMOTES_DIR = HAIL_DIR + "1.0_Battle/Emotes/";
		
		public const string MAIN_HUB_DIR = HAIL_DIR + "2.0_MainHub/";
		/// <summary>
		/// MAINHUBTAB_LOCKED_PREFAB and SEARCH_OPPONENT_SCREEN_PREFAB spell this same folder out
		/// literally after HAIL_DIR rather than using this constant.
		/// </summary>
		public const string MAIN_HUB_TABS_DIR = HAIL_DIR + "2.0_MainHub/MainHubTabs/";
		/// <summary>
		/// The guild prefab paths further down repeat "2.0_MainHub/Guilds/" as a literal instead of
		/// building on this constant, so they give the same strings but do not follow a change to
		/// it.
		/// </summary>
		public const string MAIN_HUB_GUILDS_DIR = HAIL_DIR + "2.0_MainHub/Guilds/";
		
		public const string CARDS_DIR = HAIL_DIR + "Cards/";
		public const string UI_FX_DIR = HAIL_DIR + "FX/";
		
		/// <summary>
		/// The card info, level-up, tower and tooltip paths below write "3.0_DeckManagement/"
		/// literally after HAIL_DIR, so they match this folder only while both texts stay equal.
		/// </summary>
		public const string DECK_MANAGEMENT_DIR = HAIL_DIR + "3.0_DeckManagement/";

        /// <summary>
        /// The store popup and cell paths further down also repeat "4.0_Store/" literally after
        /// HAIL_DIR.
        /// </summary>
        public const string STORE_DIR = HAIL_DIR + "4.0_Store/";
		
		public const string MESSAGING_DIR = HAIL_DIR + "5.0_Messaging/";

        public const string TOOLTIP_DIR = HAIL_DIR + "Tooltips/";

        public const string UI_LEADERBOARDS_DIR = HAIL_DIR + "Leaderboards/";

        /// <summary>
        /// Every tournament prefab path further down is built from this constant, so moving the
        /// folder only needs a change here.
        /// </summary>
        public const string UI_TOURNAMENTS_DIR = HAIL_DIR + "10.0_Tournament/";

        public const string UI_DAILY_LOGIN_DIR = HAIL_DIR + "13.0_DailyLogin/";

        public const string UI_LIVE_EVENTS_DIR = HAIL_DIR + "14.0_Events/";
		
		/// <summary>
		/// Names a prefab rather than a folder, so it has no trailing slash; it resolves to
		/// "Hail/3.0_DeckManagement/3.1_CardInfo".
		/// </summary>
		public const string CARD_STATS_POPUP_PREFAB = HAIL_DIR + "3.0_DeckManagement/3.1_CardInfo";
		/// <summary>
		/// Resolves to the same text as CARDS_DIR + "CharacterCardSlot", though it is not built
		/// from CARDS_DIR.
		/// </summary>
		public const string SLOT_CHARACTER_CARD = HAIL_DIR + "Cards/CharacterCardSlot";
		public const string CARD_LEVEL_UP_SCREEN_PREFAB = HAIL_DIR + "3.0_DeckManagement/3.2_CardLevelUpScreen";
		public const string CARD_STATS_POPUP_STAT_WIDGET = HAIL_DIR + "3.0_DeckManagement/CardInfoStatWidget";
		public const string LEVEL_UP_STAT_WIDGET = HAIL_DIR + "3.0_DeckManagement/StatWidget";		
		public const string PLAYER_LEVEL_UP_SCREEN_PREFAB = HAIL_DIR + "3.0_DeckManagement/3.2_PlayerLevelUp";
		
		public const string TOWER_SELECT_SCREEN_PREFAB = HAIL_DIR + "3.0_DeckManagement/3.4_SelectTower";
		public const string SLOT_TOWER_CARD = HAIL_DIR + "3.0_DeckManagement/TowerEquipSlot";
		public const string TOWER_STATS_POPUP_PREFAB = HAIL_DIR+"3.0_DeckManagement/3.5_TowerInfo";

		public const string CARD_STATS_TOOLTIP_PREFAB = HAIL_DIR + "3.0_DeckManagement/CardStatsTooltip";
		public const string CARD_STATS_TOOLTIP_STAT_WIDGET_PREFAB = HAIL_DIR + "3.0_DeckManagement/TooltipStat";

		public const string CARD_STATS_UNIT_INFO_TOOLTIP_PREFAB = HAIL_DIR + "3.0_DeckManagement/CardSpawnUnitInfoTooltip";
		public const string CARD_STATS_UNIT_INFO_TOOLTIP_STAT_WIDGET_PREFAB = HAIL_DIR + "3.0_DeckManagement/CardSpawnUnitInfoStatWidget";
		
		public const string DECK_CHANGE_NAME_POPUP_PREFAB = HAIL_DIR + "3.0_DeckManagement/3.0.4_NameDeck";
		
		/// <summary>
		/// Holds no directory, unlike the paths around it, so it resolves wherever the loading code
		/// that receives it looks for a bare name.
		/// </summary>
		public const string MAIN_UI_PREFAB = "MainUI";
		/// <summary>
		/// Resolves to "Hail/Loading/Fader".
		/// </summary>
		public const string UI_FADER_PREFAB = UI_LOADING_DIR+ "Fader";
		
		public const string GENERIC_LOADING_PREFAB = UI_LOADING_DIR+ "GenericLoadingView";
		public const string SERVER_LOADING_PREFAB = UI_LOADING_DIR+ "ServerLoadingView";
		public const string UI_LOADING_PREFAB = UI_LOADING_DIR+ "UILoadingView";
		public const string DESYNC_LOADING_PREFAB = UI_LOADING_DIR+ "GameplayDesyncThrobber";
		public const string INVISIBLE_LOADING_PREFAB = UI_LOADING_DIR + "InvisibleBlocker";
		public const string DIMMER_LOADING_PREFAB = UI_LOADING_DIR+ "DimmerBlocker";
		public const string FTE_LOADING_PREFAB = UI_LOADING_DIR+ "FteBlocker";
		public const string IAP_LOADING_PREFAB = UI_LOADING_DIR+ "IAPLoadingView";
		
		public const string GAMEPLAY_BLOCKING_THROBBER_PREFAB = UI_LOADING_DIR+ "GameplayBlockingThrobber";
		/// <summary>
		/// The three throbber names differ only in their trailing digit, which is part of each
		/// asset name; each is spelled out in full as its own constant.
		/// </summary>
		public const string NO_CONNECTION_THROBBER_PREFAB = UI_LOADING_DIR+"HudSlowConnectionThrobber_0";
		public const string SLOW_1_CONNECTION_THROBBER_PREFAB = UI_LOADING_DIR+"HudSlowConnectionThrobber_1";
		public const string SLOW_2_CONNECTION_THROBBER_PREFAB = UI_LOADING_DIR+"HudSlowConnectionThrobber_2";
		
		/// <summary>
		/// The global HUD, bars, title and loading screen all hang off GLOBAL_DIR, e.g. this one
		/// resolves to "Hail/0.0_Global/GlobalHudController".
		/// </summary>
		public const string GLOBAL_HUD_LAYER_PREFAB = GLOBAL_DIR+ "GlobalHudController";
		public const string GLOBAL_BOTTOM_BAR_PREFAB = GLOBAL_DIR+ "GlobalBottomBar";
		public const string GLOBAL_TOP_BAR_PREFAB = GLOBAL_DIR + "GlobalTopBar";
		public const string TITLE_SCREEN_PREFAB = GLOBAL_DIR+ "TitleScreen";
		public const string LOADING_SCREEN_PREFAB = GLOBAL_DIR+ "LoadingScreen";

		/// <summary>
		/// STORE_CONFIRMATION_POPUP further down resolves to this exact same string, so both names
		/// load one asset.
		/// </summary>
		public const string GLOBAL_POPUP_PREFAB = GLOBAL_DIR+ "GlobalPopup";
		
		public const string GLOBAL_CALLOUT_PREFAB = GLOBAL_DIR+ "HudTextCallout";
		public const string GLOBAL_CALLOUT_LONG_PREFAB = GLOBAL_DIR+ "HudTextCalloutLong";
		public const string GLOBAL_CURRENCY_CALLOUT_PREFAB = GLOBAL_DIR+ "CurrencyTextCallout";
        public const string GLOBAL_NOTIFIER_TOP_PREFAB = GLOBAL_DIR + "Global_NotifierTop";

		public const string EDIT_ACCOUNT_NAME_PREFAB = GLOBAL_DIR + "EditAccountName";
		/// <summary>
		/// The leading number in the asset name is part of that name, not taken from the folder, so
		/// it resolves to "Hail/0.0_Global/8.4_Notifications".
		/// </summary>
		public const string ALLOW_NOTIFICATIONS_POPUP_PREFAB = GLOBAL_DIR + "8.4_Notifications";
		
		public const string MATCH_HISTORY_POPUP_PREFAB = GLOBAL_DIR + "9.0_History";
		public const string MATCH_HISTORY_MATCH_CELL_PREFAB = GLOBAL_DIR + "HistoryCell";

		/// <summary>
		/// Resolves to "Hail/Tooltips/ProfileTooltip" through TOOLTIP_DIR.
		/// </summary>
		public const string PROFILE_TOOLTIP_PREFAB = TOOLTIP_DIR + "ProfileTooltip";

		public const string RATE_MY_APP_PREFAB = GLOBAL_DIR + "12_RateMyApp";

        /// <summary>
        /// The chest, arena and settings paths in this group repeat "2.0_MainHub/" after HAIL_DIR,
        /// giving e.g. "Hail/2.0_MainHub/ChestSlot".
        /// </summary>
        public const string PVP_CHEST_SLOT_PREFAB = HAIL_DIR+ "2.0_MainHub/ChestSlot";
        public const string PVP_CHEST_INFO_POPUP_PREFAB = HAIL_DIR+ "2.0_MainHub/2.2.1_ChestInfo";
        public const string TREASURE_REVEAL_SCREEN_PREFAB = HAIL_DIR+ "2.0_MainHub/2.2.2_ChestOpening";
        public const string TREASURE_REVEAL_LAYOUT_CARD_PREFAB = HAIL_DIR+ "2.0_MainHub/ChestOpeningLayouts/ChestOpeningCardLayout";
        public const string TREASURE_REVEAL_LAYOUT_ITEM_PREFAB = HAIL_DIR+ "2.0_MainHub/ChestOpeningLayouts/ChestOpeningItemLayout";
        /// <summary>
        /// Ends with a slash and is meant to be read together with the toaster prefix that follows
        /// it.
        /// </summary>
        public const string TREASURE_REVEAL_TOASTERS_DIR = HAIL_DIR+ "2.0_MainHub/ChestPrefabs/";
        /// <summary>
        /// Holds no directory; joined after the toasters directory and followed by a caller's
        /// suffix, it gives "Hail/2.0_MainHub/ChestPrefabs/pf_reveal_toaster_" plus that suffix.
        /// </summary>
        public const string TREASURE_REVEAL_TOASTER_PREFAB_PREFIX = "pf_reveal_toaster_";
        public const string SETTINGS_PREFAB = HAIL_DIR+ "2.0_MainHub/8.0_Settings";
        public const string CHEST_INFO_CARD_RARITY_AMOUNT_PREFAB = HAIL_DIR+ "2.0_MainHub/CardRarityAmount";
		public const string ARENA_LIST_POPUP_PREFAB = HAIL_DIR+ "2.0_MainHub/2.3.1_SearchArenaList";
		public const string ARENA_LIST_CELL_PREFAB = HAIL_DIR+ "2.0_MainHub/ArenaListCell";
        public const string ARENA_LIST_UNLOCKS_CELL_PREFAB = HAIL_DIR+ "2.0_MainHub/ArenaUnlocksCell";
        /// <summary>
        /// Resolves to "Hail/2.0_MainHub/Leagues/", a different folder from LEAGUE_ICONS_DIR
        /// ("Hail/CommonIcons/Leagues/") even though both end in "Leagues/".
        /// </summary>
        public const string ARENA_ICON_PREFABS_DIR = HAIL_DIR+ "2.0_MainHub/Leagues/";
		public const string ARENA_INFO_POPUP_PREFAB = HAIL_DIR+ "2.0_MainHub/2.3.2_ArenaInfo";
		public const string CHEST_CONTENTS_TOOLTIP = HAIL_DIR+ "2.0_MainHub/ChestContentsTooltip";

		// main hub tabs
		public const string MAINHUBTAB_LOCKED_PREFAB = HAIL_DIR+"2.0_MainHub/MainHubTabs/MainHubTab_locked";
		
		public const string BATTLE_CONFIRM_POPUP = HAIL_DIR+ "2.0_MainHub/2.1.1_BattleConfirm";

		public const string LEAGUE_PROMOTION_UNLOCKS_POPUP = HAIL_DIR+"2.0_MainHub/2.0.2.1_NewTower";
		public const string FREE_CHEST_UPGRADE_POPUP = HAIL_DIR+"2.0_MainHub/2.2.1.1_FreeChestUpgrade";
		
        // store
		public const string STORE_SECTION_DISPLAYS_PREFABS_DIR = HAIL_DIR+ "4.0_Store/SectionDisplays/";
		public const string STORE_CELL_LAYOUTS_DIR = HAIL_DIR + "4.0_Store/CellLayouts/";
		public const string STORE_CELL_BG_DIR = HAIL_DIR+ "4.0_Store/CellBackgrounds/";
		
		public const string STORE_CELL_PREFAB = HAIL_DIR+ "4.0_Store/StoreCellWidget";
		public const string STORE_SUBSCRIPTION_CELL_PREFAB = HAIL_DIR+ "4.0_Store/StoreSubscriptionCellWidget";
		/// <summary>
		/// These two prefixes hold no directory; they pair with STORE_CELL_LAYOUTS_DIR and
		/// STORE_CELL_BG_DIR respectively.
		/// </summary>
		public const string STORE_CELL_LAYOUTS_PREFIX = "pf_store_cell_layout_";
		public const string STORE_CELL_BG_PREFIX = "pf_store_cell_background_";

        public const string STORE_SECTION_DISPLAYS_PREFIX = "pf_store_display_";

        public const string UPSELL_POPUP_PREFAB = HAIL_DIR+ "4.0_Store/4.3_Upsell";
		/// <summary>
		/// Resolves to the same string as GLOBAL_POPUP_PREFAB, "Hail/0.0_Global/GlobalPopup", not
		/// to a store folder.
		/// </summary>
		public const string STORE_CONFIRMATION_POPUP = HAIL_DIR+ "0.0_Global/GlobalPopup";
		public const string STORE_CHECKOUT_CURRENCY_POPUP = HAIL_DIR+ "4.0_Store/4.2.1_CurrencyCheckout";
		public const string STORE_CHECKOUT_CARDS_POPUP = HAIL_DIR+ "4.0_Store/4.2.2_CardCheckout"; 
		public const string STORE_CHECKOUT_CHEST_POPUP = HAIL_DIR + "4.0_Store/4.2.3_ChestCheckout";
		public const string STORE_CHECKOUT_BUNDLE_POPUP = HAIL_DIR + "4.0_Store/4.2.4_BundleCheckout";
		public const string STORE_CHECKOUT_GUILD_OFFER_POPUP = HAIL_DIR + "4.0_Store/4.2.4.1_GuildGiftCheckout";
		
		public const string STORE_PURCHASE_PROGRESSION_GROUP = HAIL_DIR+ "4.0_Store/PurchaseProgression";
		public const string STORE_STAMP_BAR_DIVISION_PREFAB = HAIL_DIR + "4.0_Store/StoreBarDivision";
		public const string STORE_STAMP_BAR_FILL_PREFAB = HAIL_DIR + "4.0_Store/StoreBarFilled";
		
		public const string SEARCH_OPPONENT_SCREEN_PREFAB = HAIL_DIR+ "2.0_MainHub/MainHubTabs/SearchForOpponents";

		/// <summary>
		/// Written with a literal "1.0_Battle/", so it equals BATTLE_DIR + "1_Battle" without being
		/// built from it.
		/// </summary>
		public const string PRE_BATTLE_SCREEN_PREFAB = HAIL_DIR + "1.0_Battle/1_Battle";
		
		public const string BATTLE_HUD_SCREEN_PREFAB = BATTLE_DIR + "HailHUD";
		public const string BATTLE_HUD_MANA_BAR_PIP_PREFAB = BATTLE_DIR + "ManaBarPip";
		public const string POST_BATTLE_SCREEN_PREFAB = BATTLE_DIR + "PostBattleScreen";
		
		/// <summary>
		/// The health bar subfolder has no directory constant of its own, so "HealthBars/" is
		/// repeated in each of these three paths.
		/// </summary>
		public const string BATTLE_HUD_HP_BAR_UNIT_PREFAB = BATTLE_DIR + "HealthBars/HealthBarUnit";
		public const string BATTLE_HUD_HP_BAR_TOWER_PREFAB = BATTLE_DIR + "HealthBars/HealthBarTower";
		public const string BATTLE_HUD_HP_BAR_TOWER_KING = BATTLE_DIR + "HealthBars/HealthBarKingTower";
		
		/// <summary>
		/// These resolve inside the same folder as BATTLE_INDICATORS_DIR, e.g.
		/// "Hail/1.0_Battle/Indicators/AggroGroup", but are built from BATTLE_DIR.
		/// </summary>
		public const string BATTLE_AGGRO_PREFAB = BATTLE_DIR + "Indicators/AggroGroup";
		public const string BATTLE_DROP_ZONE_PREFAB = BATTLE_DIR + "Indicators/DropZone_v2";
		public const string BATTLE_SPAWN_TIMER_PREFAB = BATTLE_DIR + "Indicators/SpawnTimer";
		
		public const string BATTLE_HUD_CALLOUT_BASE_PREFAB = BATTLE_DIR + "BattleTextCallout";
		public const string BATTLE_HUD_CALLOUT_LONG_BASE_PREFAB = BATTLE_DIR + "BattleTextCalloutLong";
		/// <summary>
		/// The timed callouts share a "Callouts/" subfolder that, like "HealthBars/", is repeated
		/// in each path.
		/// </summary>
		public const string BATTLE_HUD_TIME_CALLOUT_COUNTDOWN = BATTLE_DIR + "Callouts/Time_FinalCountdown";
		public const string BATTLE_HUD_TIME_CALLOUT_30 = BATTLE_DIR + "Callouts/Time_30secs";
		public const string BATTLE_HUD_TIME_MATCH_OVER = BATTLE_DIR + "Callouts/Time_MatchOver";
		public const string BATTLE_HUD_TIME_60_SEC = BATTLE_DIR + "Callouts/Time_60secs";
		public const string BATTLE_HUD_DOUBLE_ENERGY = BATTLE_DIR + "Callouts/Time_DoubleEnergy";
		public const string BATTLE_HUD_EXTRA_TIME = BATTLE_DIR + "Callouts/Time_ExtraTime";
		public const string BATTLE_HUD_SUDDEN_DEATH = BATTLE_DIR + "Callouts/Time_SuddenDeath";
		
		/// <summary>
		/// Holds no directory, so a caller must supply both the folder and the suffix.
		/// </summary>
		public const string BATTLE_SPAWN_RANGE_INDICATOR_PREFIX = "pf_ui_indicator_";
		
		public const string POST_BATTLE_REWARD_WIDGET_PREFAB = BATTLE_DIR + "RewardWidget";
		public const string POST_BATTLE_REVENGE_REQUEST_POPUP_PREFAB = BATTLE_DIR + "ConfirmRevengePopup";
		
		/// <summary>
		/// The normal, replay and spectate emote layers differ only in their name suffix and share
		/// EMOTES_DIR.
		/// </summary>
		public const string EMOTES_DISPLAY_CONTROLLER = EMOTES_DIR + "EmotesLayer";
		public const string EMOTES_REPLAY_DISPLAY_CONTROLLER = EMOTES_DIR + "EmotesLayer_Replay";
		public const string EMOTES_SPECTATE_DISPLAY_CONTROLLER = EMOTES_DIR + "EmotesLayer_Spectate";
		
		public const string EMOTES_BUTTON_ICON = EMOTES_DIR + "BtnEmoteIcon";
		public const string EMOTES_BUTTON_TEXT = EMOTES_DIR + "BtnEmoteText";
		
		// base elements
		public const string LOADOUT_SLOT_PREFAB = "LoadoutSlot";
		/// <summary>
		/// Like LOADOUT_SLOT_PREFAB, these card names hold no directory part, so they resolve only
		/// through whatever root the caller adds.
		/// </summary>
		public const string SPECTATE_CARD_SLOT_PREFAB = "SpectateCardSlot";
		public const string CARD_CHARACTER_PREFAB = "CharacterCard";
		public const string CARD_STORE_CHARACTER_PREFAB = "StoreCharacterCard";
		public const string CARD_CHARACTER_EMPTY_PREFAB = "CharacterCardSlotEmpty";
		
		public const string CARD_ITEM_PREFAB = "ItemCard";
		public const string CARD_TOWER_PREFAB = "TowerCard";
		public const string CARD_ABILITY_PREFAB = "AbilityCard";
		
		/// <summary>
		/// Plain names with no directory or prefix.
		/// </summary>
		public const string CARD_ITEM_FRAME = "card_frame_item";
		public const string CARD_TOWER_FRAME = "card_frame_tower";
		public const string CARD_ABILITY_FRAME = "card_frame_ability";
		
		/// <summary>
		/// Written as a full literal that equals CARDS_DIR + "DeckDisplayCardCell", so it does not
		/// follow a change to HAIL_DIR or CARDS_DIR.
		/// </summary>
		public const string DECK_DISPLAY_CARD_CELL = "Hail/Cards/DeckDisplayCardCell";
		
		//ICON DIRS
		public const string COMMON_ICONS_DIR = HAIL_DIR + "CommonIcons/";
		/// <summary>
		/// Icon folders nest one level under COMMON_ICONS_DIR, so this resolves to
		/// "Hail/CommonIcons/CardIcons/".
		/// </summary>
		public const string CARD_ICONS_DIR = COMMON_ICONS_DIR + "CardIcons/";
		public const string GLOBAL_ICONS_DIR = COMMON_ICONS_DIR + "Global/";
		public const string STATS_ICONS_DIR = COMMON_ICONS_DIR + "StatIcons/";
		public const string LEAGUE_ICONS_DIR = COMMON_ICONS_DIR + "Leagues/";
        public const string SPRITES_DIR = COMMON_ICONS_DIR + "Sprites/";
		public const string PVP_ICONS_DIR = COMMON_ICONS_DIR + "PVP/";
		public const string GUILDS_ICONS_DIR = COMMON_ICONS_DIR + "GuildIcons/";
		public const string NEWS_ICONS_DIR = COMMON_ICONS_DIR + "News/";
		public const string LEADERBOARD_ICONS_DIR = COMMON_ICONS_DIR + "Leaderboards/";
		public const string CURRENCY_ICONS_DIR = COMMON_ICONS_DIR + "Currency/";
		public const string TOURNAMENT_ICONS_DIR = COMMON_ICONS_DIR + "Tournaments/";
        public const string GUILD_QUEST_ICONS_DIR = COMMON_ICONS_DIR + "QuestIcons/";
		
		/// <summary>
		/// Unlike the global and stat prefixes it ends without an underscore, so anything appended
		/// joins the last word directly.
		/// </summary>
		public const string CARD_ICON_PREFIX = "pf_icon_card";
		/// <summary>
		/// Holds no directory; it pairs with GLOBAL_ICONS_DIR, giving
		/// "Hail/CommonIcons/Global/pf_icon_global_" followed by a caller's suffix.
		/// </summary>
		public const string GLOBAL_ICON_PREFIX = "pf_icon_global_";
		public const string STAT_ICON_PREFIX = "pf_icon_stat_";
        public const string SPRITES_PREFIX = "pf_sprite_";
        /// <summary>
        /// Also ends without an underscore, so an appended suffix joins directly onto "icon".
        /// </summary>
        public const string GUILDS_ICON_PREFIX = "pf_guild_icon";
        
        /// <summary>
        /// A full path rather than a prefix:
        /// "Hail/CommonIcons/Tournaments/pf_icon_tournament_info_01".
        /// </summary>
        public const string TOURNAMENT_ICONS_DEFAULT = TOURNAMENT_ICONS_DIR+"pf_icon_tournament_info_01";

		/// <summary>
		/// The off and on chest images are two full paths under PVP_ICONS_DIR that differ only in
		/// their last word.
		/// </summary>
		public const string ICON_CHEST_OFF_IMAGE = PVP_ICONS_DIR + "pf_icon_free_chest_off";
		public const string ICON_CHEST_ON_IMAGE = PVP_ICONS_DIR + "pf_icon_free_chest_on";

		// guilds
		public const string GUILD_CELL_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/GuildCell";
		public const string GUILD_PLAYER_CELL_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/PlayerCell";
        public const string GUILD_FRIEND_CELL_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/FriendCell";
		public const string GUILD_VIEW_IN_GUILD_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/MainHubTab_Guilds";
		public const string GUILD_VIEW_NOT_IN_GUILD_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/MainHubTab_NoGuilds";
		public const string GUILD_CHAT_USER_CELL_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/ChatBubbleUser";
		public const string GUILD_CHAT_GUILD_MEMBER_CELL_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/ChatBubbleGuildMembers";
		public const string GUILD_CHAT_POSITIVE_NOTIFICATION_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/ChatPositiveNotification";
		public const string GUILD_CHAT_NEGATIVE_NOTIFICATION_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/ChatNegativeNotification";
		public const string GUILD_CHAT_DONATION_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/ChatDonationRequest";
		public const string GUILD_CHAT_FRIENDLY_BATTLE_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/ChatFriendlyBattle";
		public const string GUILD_CHAT_JOIN_REQUEST_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/ChatJoinRequest";
		public const string GUILD_CHAT_SHARE_REPLAY_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/ChatShare";
		public const string GUILD_CHAT_NEW_MESSAGES_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/ChatNewMessagesSeparator";
		public const string GUILD_SHARE_REPLAY_MESSAGE = HAIL_DIR + "2.0_MainHub/Guilds/9.1_ShareMessage";
		/// <summary>
		/// Its name has no GUILD part, but the path points into the guilds folder.
		/// </summary>
		public const string BATTLE_RESULTS_POPUP_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/6.1.2.2_BattleResult";
		public const string GUILD_INFO_POPUP_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/6.6_GuildInfo";
		public const string GUILD_REQUEST_CARD_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/6.1.1_RequestCards";
		public const string GUILD_QUEST_CELL_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/GuildQuestCell";
		public const string PLAYER_INFO_POPUP_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/6.7_PlayerInfo";
		public const string GUILD_BADGE_POPUP_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/6.3.1_SelectBadge";
		/// <summary>
		/// Shares the "6.3.1_" leading number with the badge popup; the two paths differ only after
		/// it.
		/// </summary>
		public const string GUILD_LOCATION_POPUP_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/6.3.1_SelectRegion";
		public const string GUILDS_BADGE_CELL_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/GuildBadgeCell";
		public const string GUILDS_LOCATION_CELL_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/GuildLocationCell";
		public const string GUILD_SETTINGS_POPUP_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/6.6.1_GuildSettings";
		public const string GUILD_FRIENDLY_BATTLE_POPUP_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/6.1.2.1_FriendlyBattlePopup_v2";
        
		public const string GUILD_PERKS_CELL_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/GuildPerkCell";
		public const string GUILD_PERKS_WIDGET_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/GuildPerkWidget";
		public const string GUILD_JOIN_REQUEST_MESSAGE_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/AskToJoinMessagePopup";
		public const string GUILD_INBOX_MESSAGE_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/GuildInboxMessagePopup";

		public const string PLAYER_INFO_STAT_CELL_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/PlayerInfoStatCell";

		public const string GUILD_LEVEL_UP_POPUP_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/6.8_GuildLevelUp";
		public const string GUILD_LEVEL_UP_PERK_WIDGET_PREFAB = HAIL_DIR + "2.0_MainHub/Guilds/GuildLevelUpPerkWidget";
		
		//Tournaments
		public const string TOURNAMENTS_LIST_PREFAB = UI_TOURNAMENTS_DIR + "10.1_TournamentsList";
		public const string TOURNAMENTS_LIST_CELL_PREFAB = UI_TOURNAMENTS_DIR + "TournamentCell_Timer";
		public const string TOURNAMENTS_MAIN_PREFAB = UI_TOURNAMENTS_DIR + "10.2_TournamentsMain";
		public const string TOURNAMENTS_CONFIRM_POPUP_PREFAB = UI_TOURNAMENTS_DIR + "10.1.1_TournamentConfirm";
		public const string TOURNAMENTS_CONFIRM_ONE_TIME_LIST_POPUP_PREFAB = UI_TOURNAMENTS_DIR + "10.1.1_TournamentConfirmOneTimeReward";
		public const string TOURNAMENTS_CONFIRM_CARD_POPUP_PREFAB = UI_TOURNAMENTS_DIR + "10.1.1_TournamentConfirmCard";
		public const string TOURNAMENTS_CARD_DRAFT_PREFAB = UI_TOURNAMENTS_DIR + "10.2_ChooseCard";
		public const string TOURNAMENTS_DRAFT_CARD_CONTAINER_PREFAB = UI_TOURNAMENTS_DIR + "DraftCardContainer";
		public const string TOURNAMENTS_SEARCH_OPPONENT_PREFAB = UI_TOURNAMENTS_DIR + "10.3_SearchForOpponents";
		public const string TOURNAMENTS_PROGRESS_PIP_PREFAB = UI_TOURNAMENTS_DIR + "ProgressPip";
		public const string TOURNAMENTS_LOSS_PIP_PREFAB = UI_TOURNAMENTS_DIR + "LossPip";
		public const string TOURNAMENTS_EVENT_INFO_CELL_PREFAB = UI_TOURNAMENTS_DIR + "TournamentInfoCell";
		public const string TOURNAMENTS_EVENT_INFO_POPUP_PREFAB = UI_TOURNAMENTS_DIR + "10.1.2_TournamentInfo";
		public const string TOURNAMENTS_PRIZES_POPUP_PREFAB = UI_TOURNAMENTS_DIR + "10.2.2_Prizes";
		public const string TOURNAMENTS_PRIZE_CELL_PREFAB = UI_TOURNAMENTS_DIR + "PrizeCell";
		public const string TOURNMANETS_ONE_TIME_TOOLTIP_PREFAB = UI_TOURNAMENTS_DIR + "TournamentOneTimeRewardTooltip";
		public const string TOURNAMENTS_ONE_TIME_REWARD_PIP_PREFAB = UI_TOURNAMENTS_DIR + "OneTimeRewardPip";
		public const string TOURNAMENTS_ONE_TIME_REWARD_WIDGET_PREFAB = UI_TOURNAMENTS_DIR + "TournamentOneTimeWidget";
		
		// Daily Login
		public const string DAILY_LOGIN_POPUP_PREFAB = UI_DAILY_LOGIN_DIR + "13.0_DailyLogin";
		public const string DAILY_LOGIN_CELL_PREFAB = UI_DAILY_LOGIN_DIR + "DayCell";
		
		// Live Events
		public const string LIVE_EVENTS_POPUP_PREFAB = UI_LIVE_EVENTS_DIR + "14.0_EventsMain";
		public const string LIVE_EVENTS_CELL_PREFAB = UI_LIVE_EVENTS_DIR + "EventCell";
		public const string LIVE_EVENTS_LEADERBOARD_USER_PREFAB = UI_LIVE_EVENTS_DIR + "EventLeaderboardPlayerCell";
		public const string LIVE_EVENTS_LEADERBOARD_GUILD_PREFAB = UI_LIVE_EVENTS_DIR + "EventLeaderboardGuildCell";
		public const string LIVE_EVENTS_PREVIOUS_LEADERBOARD_HEADER_PREFAB = UI_LIVE_EVENTS_DIR + "EventPreviousLeaderboardHeader";
		public const string LIVE_EVENTS_REWARDS_CELL_PREFAB = UI_LIVE_EVENTS_DIR + "EventRewardsCell";
		public const string LIVE_EVENTS_REWARDS_DROP_WIDGET_PREFAB = UI_LIVE_EVENTS_DIR + "EventRewardsDropWidget";
		public const string LIVE_EVENTS_TOP_REWARD_WIDGET_PREFAB = UI_LIVE_EVENTS_DIR + "EventTopRewardWidget";
		
		// Leaderboards
		public const string ICON_LEADERBOARD_PLACE_PREFIX = LEADERBOARD_ICONS_DIR+"icon_leaderboard_place_";
		public const string LEADERBOARDS_CELL_USER = UI_LEADERBOARDS_DIR+"LeaderboardPlayerCell";
		public const string LEADERBOARDS_CELL_GUILD = UI_LEADERBOARDS_DIR+"LeaderboardGuildCell";
		public const string GLOBAL_LEADERBOARDS_SCREEN_PREFAB = UI_LEADERBOARDS_DIR + "9.1_Leaderboards";
		
		// messaging
		public const string MESSAGING_POPUP_PREFAB = MESSAGING_DIR + "5.0_MOTD_v2";
		
		public const string NEWS_WIDGET_BASE_PREFAB = MESSAGING_DIR + "MOTDNewsCell";
		/// <summary>
		/// A full path under NEWS_ICONS_DIR: "Hail/CommonIcons/News/pf_sprite_news_default".
		/// </summary>
		public const string NEWS_IMAGE_DEFAULT = NEWS_ICONS_DIR + "pf_sprite_news_default";
		
		public const string MAILBOX_CELL_PREFAB =  MESSAGING_DIR + "MailboxCell";
		public const string MAILBOX_CELL_GUILD_INVITE_PREFAB = MESSAGING_DIR + "MailboxCell_ClanInvite";
		public const string MAILBOX_LETTER_POPUP_PREFAB = MESSAGING_DIR + "MailboxLetterPopup";
		public const string DONATIONS_RECEIVED_NOTIFICATION_PREFAB =  MESSAGING_DIR + "5.0.1_CardReceived";
		public const string SEASON_RESULTS_POPUP_PREFAB =  MESSAGING_DIR + "SeasonsResults";

		public const string MESSAGING_VISUAL_ADS_LAYOUTS_DIR =  MESSAGING_DIR + "VisualLayouts/";
		/// <summary>
		/// Already includes the layouts folder, so it equals MESSAGING_VISUAL_ADS_LAYOUTS_DIR +
		/// "MOTDVisual_"; appending the directory again would double it.
		/// </summary>
		public const string MESSAGING_VISUAL_ADS_LAYOUTS_PREFIX =  MESSAGING_DIR + "VisualLayouts/MOTDVisual_";
		
		public const string MESSAGING_VISUAL_ADS_PIPS = MESSAGING_DIR + "VisualAdsPip";
		public const string MESSAGING_VISUAL_ADS_BUTTON = MESSAGING_DIR + "VisualAdsButton";
		
		// UI FX
		public const string UI_FX_MANAGER_PREFAB = "UIFXManager";
		public const string UI_FX_GROUP_PREFAB = UI_FX_DIR + "UIFXGroup";
		public const string UI_FX_RAW_IMAGE_PREFAB = UI_FX_DIR + "UIFXRawImage";
		
		
		// ANIMATIONS FX (KEYS)
        public const string ANIM_CANVAS_FADE_IN = "CanvasFadeIn";
		
		//FTE
		public const string FTE_DIR = HAIL_DIR+"FTE/";
		public const string FTE_DIALOG_PREFAB = FTE_DIR + "FteDialog";
		public const string FTE_CALLOUT_PREFAB = FTE_DIR + "FTETextCallout";
		
		// inline text constants
		public const string INLINE_POSITIVE_DELTA_FORMAT = "<color=green> + {0}</color>";
        /// <summary>
        /// Takes an index as {0}; formatting it with INLINE_CURRENCY_HARD gives
        /// "&lt;sprite=\"currency\" index=2&gt;".
        /// </summary>
        public const string INLINE_CURRENCY_TEXT = "<sprite=\"currency\" index={0}>";
        /// <summary>
        /// Wraps {0} in a monospace tag at 2.50em, so each character takes the same width and
        /// changing digits do not change the text width.
        /// </summary>
        public const string INLINE_MONOSPACE_TEXT_FORMAT = "<mspace=2.50em>{0}</mspace>";

        /// <summary>
        /// Indices to pass into INLINE_CURRENCY_TEXT; they must match the entries of the "currency"
        /// sprite asset.
        /// </summary>
        public const int INLINE_CURRENCY_SOFT = 0;
        public const int INLINE_CURRENCY_XP = 1;
        public const int INLINE_CURRENCY_HARD = 2;

        /// <summary>
        /// These icons write their sprite index directly instead of going through
        /// INLINE_CURRENCY_TEXT, so they need no formatting call. Each index must still match the
        /// "currency" sprite asset.
        /// </summary>
        public const string INLINE_ICON_TIMER = "<sprite=\"currency\" index=14>";
        public const string INLINE_ICON_TICKET = "<sprite=\"currency\" index=4>";
        public const string INLINE_ICON_ENERGY = "<sprite=\"currency\" index=3>";
        public const string INLINE_ICON_CARDS = "<sprite=\"currency\" index=15>";
        public const string INLINE_ICON_TOURNAMENT = "<sprite=\"currency\" index=8>";
        public const string INLINE_ICON_GUILD_XP = "<sprite=\"currency\" index=13>";
        public const string INLINE_ICON_TROPHY = "<sprite=\"currency\" index=5>";
	}
}
