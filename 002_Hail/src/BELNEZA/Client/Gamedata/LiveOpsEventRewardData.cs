/*
 * Holds reward tiers for live-ops events, each covering a range from From to To with item rewards
 * and an optional product, and gathers all tiers that share an ID.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata {
    public class LiveOpsEventRewardDataWrapper : BaseGameData<LiveOpsEventRewardData, string>
    {
        /// <summary>
        /// Scans every row instead of using FindByPK because several tiers share one ID. The result
        /// is empty, never null, when nothing matches.
        /// </summary>
        public List<LiveOpsEventRewardData> GetRewardsForEventId(string rewardsId) {
            List<LiveOpsEventRewardData> ret = new List<LiveOpsEventRewardData>();
            for (int i = 0; i < Items.Count; i++) {
                if (Items[i].Id.Equals(rewardsId)) {
                    ret.Add(Items[i]);
                }
            }

            if (ret.Count > 0) {
                // Orders tiers by From, ascending. Example: tiers with From 11 and From 1 come
                // back as 1, then 11.
                ret.Sort(delegate(LiveOpsEventRewardData a, LiveOpsEventRewardData b) {
                    return a.From.CompareTo(b.From);
                });
            }

            return ret;
        }
        
    }

    public class LiveOpsEventRewardData
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("from")]
        public int From;

        [JsonProperty("to")]
        public int To;

        [JsonProperty("reward_items")]
        public List<GamedataKeyValueStringInteger> RewardItemList;

        [JsonProperty("reward_product")]
        public string RewardProduct;
    }
}
