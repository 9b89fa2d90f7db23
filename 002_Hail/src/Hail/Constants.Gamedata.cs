/*
 * Holds the string keys, id prefixes and fixed index values for game data as compile-time
 * constants on the partial Constants class. The DATA_, config-key and URL_ strings are lookup
 * names, not the values they name. The item prefixes are the leading text of an item id. Nothing
 * here holds state or needs any call order.
 */
using UnityEngine;

namespace Hail
{
    public partial class Constants
    {
        // item ids
        public const string ID_ITEM_PREFIX_PVP_CHEST = "pvp_chest_";
        public const string ID_ITEM_PREFIX_START_CHEST = "star_chest_";

        // config data
        public const string DATA_BATTLE_TIMER = "battle_timer";
        public const string DATA_OVERTIME_START = "overtime_start";
        public const string DATA_SUDDEN_DEATH_TIMER = "sudden_death_timer";

        // constant config values
        public const int LEFT_TOWER_OBJECTIVE_INDEX = 2;
        public const int RIGHT_TOWER_OBJECTIVE_INDEX = 1;
        public const int CENTRAL_TOWER_OBJECTIVE_INDEX = 4;

        // config keys
        public const string CONVERSION_GEM_TO_ESSENCES = "currency_conversion_soft";
        public const string TOOLTIP_ID_PREFIX = "tooltip_id_prefix";
        public const string DATA_GUILD_CREATE_COST = "guild_create_cost";
        public const string LEAGUE_DATA_CHEST_LIST = "league_info_chest_list";
        public const string BATTLE_CURRENCY_REWARD_DAILY_LIMIT = "max_coin_reward_per_day";
        public const string URL_CUSTOMER_SUPPORT = "url_customer_support";
        public const string URL_TERMS_OF_SERVICE = "url_terms_of_service";
        public const string URL_PRIVACY_POLICY = "url_privacy_policy";
        public const string URL_FORUMS = "url_forums";
        public const string TOURNAMENT_TOKEN_PREFIX = "tournament_token_format";
        public const string TOURNAMENT_ENTRY_PRODUCT_ID = "tournament_entry_product_id";
        public const string RMA_MIN_LEAGUE = "rma_min_league";
        public const string RMA_MIN_WIN_STREAK = "rma_min_win_streak";
    }
}
