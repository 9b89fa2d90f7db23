/*
 * Holds live-ops event definitions, with localization IDs, an icon and reward references, and
 * resolves one or several event IDs to rows through FindByPK.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata {
    public class LiveOpsEventDataWrapper : BaseGameData<LiveOpsEventData, string>
    {
        /// <summary>
        /// Keeps the order of ids and drops any ID that has no row, so the result may be shorter
        /// than the input. A null list gives an empty list, and a repeated ID appears twice.
        /// </summary>
        public List<LiveOpsEventData> GetDataByIds(List<string> ids) {
            List<LiveOpsEventData> ret = new List<LiveOpsEventData>();

            if (ids == null) {
                return ret;
            }

            for (int i = 0; i < ids.Count; i++) {
                LiveOpsEventData data = FindByPK(ids[i]);

                if (data == null) {
                    continue;
                }

                ret.Add(data);
            }

            return ret;
        }

        /// <summary>
        /// Returns FindByPK's result unchanged, so the caller must handle null.
        /// </summary>
        public LiveOpsEventData GetDataById(string id) {
            LiveOpsEventData data = FindByPK(id);

            return data;
        }
    }

    public class LiveOpsEventData
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("user_type")]
        public string UserType;

        [JsonProperty("loc_name")]
        public string NameLocId;

        [JsonProperty("loc_desc")]
        public string DescLocId;

        [JsonProperty("icon")]
        public string Icon;

        [JsonProperty("top_rewards")]
        public List<GamedataKeyValueStringInteger> TopRewardList;

        /// <summary>
        /// RewardList holds plain strings, while TopRewardList pairs keys with integer values.
        /// </summary>
        [JsonProperty("rewards")]
        public List<string> RewardList;
    }
}
