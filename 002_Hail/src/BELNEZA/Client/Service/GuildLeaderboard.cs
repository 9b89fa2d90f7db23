/*
 * Newtonsoft.Json models for three kinds of leaderboard rows, each adding its own JSON-mapped
 * fields to LeaderboardInfo.
 */
using Newtonsoft.Json;
using BELNEZA.Client.Model;
using UnityEngine;

namespace BELNEZA.Client.Service
{
    public class GuildLeaderboard : LeaderboardInfo
    {
        [JsonProperty("status")]
        public int _guildStatus;

        [JsonProperty("donations")]
        public int Donations;

        [JsonProperty("score")]
        public int Score;

        /// <summary>
        /// JSON ignores this field, so it stays 0 after deserialization until code sets it.
        /// </summary>
        [JsonIgnore]
        public int WeeklyDonations;

        public GuildUserStatus GuildStatus
        {
            get
            {
                // Any integer is cast, including values that GuildUserStatus does not name.
                return (GuildUserStatus)_guildStatus;
            }
        }
    }

    public class UserLeaderboardInfo : LeaderboardInfo
    {
        [JsonProperty("guild_id")]
        public string GuildId;

        [JsonProperty("guild_name")]
        public string GuildName;

        [JsonProperty("guild_icon")]
        public string GuildIcon;

        [JsonProperty("fb_id")]
        public string FacebookId;
    }

    public class GuildsLeaderboardInfo : LeaderboardInfo
    {
        [JsonProperty("guild_icon")]
        public string GuildIcon;

        [JsonProperty("tot_users")]
        public int TotalMembers;

        [JsonProperty("max_users")]
        public int MaxMembers;

        [JsonProperty("guild_name")]
        public string GuildName;
    }
}
