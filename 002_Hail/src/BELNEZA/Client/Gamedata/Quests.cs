/*
 * Declares quest records and their string-keyed table. Rewards passes the raw key/integer pairs in
 * _rewards to Consumables.GetRewardConsumables, and that conversion runs again on every access.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    public class QuestsWrapper : BaseGameData<QuestData, string>
    {
    }

    public class QuestData
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("title")]
        public string TitleId;

        [JsonProperty("desc")]
        public string DescId;

        [JsonProperty("type")]
        public string Type;

        [JsonProperty("value")]
        public int AmountNeeded;

        [JsonProperty("rarity")]
        public string Rarity;

        [JsonProperty("icon")]
        public string Icon;

        [JsonProperty("rewards")]
        public List<GamedataKeyValueStringInteger> _rewards;

        public List<IConsumable> Rewards
        {
            get
            {
                return Consumables.GetRewardConsumables(_rewards);
            }
        }
    }
}
