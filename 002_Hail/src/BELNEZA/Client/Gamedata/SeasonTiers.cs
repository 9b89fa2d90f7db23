/*
 * Maps a trophy count to a season tier and a tier to a league index. GetTierByTrophies scans
 * Items, which it expects sorted by ascending TrophiesForPromo, and the player variants read
 * trophies from ClientManager. GetLeagueIndexForTierId numbers the tiers after the highest PvP
 * league Number.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    public class SeasonTiersDataWrapper : BaseGameData<SeasonTiersData, string>
    {
        public SeasonTiersData GetPlayerTier()
        {
            if(ClientManager.Instance == null || Items == null || Items.Count <= 0)
            {
                return null;
            }
            return GetTierByTrophies(ClientManager.Instance.UserStat.Trophies);
        }

        /// <summary>
        /// Returns null when there is no client or no tiers, but an empty string when the player is
        /// below the first tier.
        /// </summary>
        public string GetPlayerTierId()
        {
            if (ClientManager.Instance == null || Items == null || Items.Count <= 0)
            {
                return null;
            }
            var data = GetTierByTrophies(ClientManager.Instance.UserStat.Trophies);
            return data != null ? data.Id : string.Empty;
        }

        /// <summary>
        /// Below the first threshold there is no tier. For example, thresholds 100, 500 and 1000
        /// give null for 50 trophies, the second tier for 600, and the last tier for 1000 or more.
        /// </summary>
        public SeasonTiersData GetTierByTrophies(int trophies)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if(i == 0 && trophies < Items[i].TrophiesForPromo)
                {
                    //gets -1 league, which indicates on leagueIndex that it doesn't have a tier associated with it
                    return null;
                }
                if (i == Items.Count - 1)
                {
                    //its the last data, return that
                    return Items[Items.Count - 1];
                }
                if (Items[i].TrophiesForPromo <= trophies && Items[i + 1].TrophiesForPromo > trophies)
                {
                    return Items[i];
                }
            }
            return null;
        }

        /// <summary>
        /// Tier indices start one past the last league. With leagues numbered up to 10, the first
        /// tier maps to 11 and the third to 13, and a null, empty or unknown tierId gives 11.
        /// </summary>
        public int GetLeagueIndexForTierId(string tierId)
        {
            int firstIndex = GamedataManager.Instance.Gamedata.PvpLeaguesData.GetLastLeagueIndex() + 1;
            if (string.IsNullOrEmpty(tierId))
            {
                return firstIndex;
            }

            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].Id.Equals(tierId))
                {
                    return firstIndex + i; ;
                }
            }
            //it can't find the league, so it will be the first league it the list (which will be unranked)
            return firstIndex; 
        }
    }

    public class SeasonTiersData
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("loc_id")]
        public string LocId;

        [JsonProperty("req")]
        public int TrophiesForPromo;

        [JsonProperty("reset_value")]
        public int TrophiesResetValue;

        [JsonProperty("product_reward")]
        public string Reward;

        [JsonProperty("icon")]
        public string Icon;
    }
}
