/*
 * Declares PvP season reward rows covering levels from Level to LevelTo, with separate reward
 * lists for solo play and for guilds. The wrapper adds no lookups.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BELNEZA.Client.Gamedata {
    public class PVPSeasonRewardsDataWrapper : BaseGameData<PVPSeasonRewardsData, int>
    {
    }

    public class PVPSeasonRewardsData
    {
        [JsonProperty("level")]
        public int Level;

        [JsonProperty("level_to")]
        public int LevelTo;

        [JsonProperty("solo_rewards")]
        public List<GamedataKeyValueStringInteger> SoloRewards;

        [JsonProperty("guild_rewards")]
        public List<GamedataKeyValueStringInteger> GuildRewards;
    }
}
