/*
 * Declares tournament records and their string-keyed table, plus a batch lookup. GetDataByIds
 * resolves each ID through FindByPK and returns the records it finds in the order of the input. A
 * null list gives an empty list rather than null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BELNEZA.Client.Gamedata
{
    public class TournamentWrapper : BaseGameData<TournamentData, string>
    {
        public List<TournamentData> GetDataByIds(List<string> ids)
        {
           List<TournamentData> retList = new List<TournamentData>();
           if(ids == null)
            {
                return retList;
            }
            for (int i = 0; i < ids.Count; i++)
            {
                TournamentData data = FindByPK(ids[i]);
                // Unknown IDs are skipped rather than added as null, so the result can be shorter
                // than ids. A repeated ID adds its record again.
                if(data == null)
                {
                    continue;
                }
                retList.Add(data);
            }
            return retList;
        }
    }

    public class TournamentData
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("loc_name")]
        public string NameLocId;

        [JsonProperty("loc_desc")]
        public string DescLocId;

        [JsonProperty("loc_extdesc")]
        public string ExtendedDescLocId;

        [JsonProperty("icon")]
        public string Icon;

        [JsonProperty("bg_icon")]
        public string BackgroundIcon;

        [JsonProperty("entry_product")]
        public string EntryProduct;

        [JsonProperty("max_wins")]
        public int MaxWins;

        [JsonProperty("max_losses")]
        public int MaxLosses;

        [JsonProperty("min_reward")]
        public string MinRewardProduct;

        [JsonProperty("max_reward")]
        public string MaxRewardProduct;

        [JsonProperty("product_reward")]
        public string ProductReward;

        [JsonProperty("top_reward")]
        public string TopReward;

        [JsonProperty("one_time_rewards_wins")]
        public List<int> OneTimeRewardsAtWins;

        [JsonProperty("one_time_rewards_product")]
        public List<string> OneTimeRewardsProduct;
    }
}
