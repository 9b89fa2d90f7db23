/*
 * Turns a daily-login table row, looked up by day, into a single ProductDrop. A chest product tied
 * to the player's league takes priority over the first listed item reward, and no other reward
 * entry in the row is used.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Client.Model;

namespace BELNEZA.Client.Gamedata {
    public class DailyLoginRewardsDataWrapper : BaseGameData<DailyLoginRewardsData, int>
    {
        public DailyLoginRewardsData GetRewardDataForDay(int day)
        {
            // Any null from FindByPK is passed straight back to the caller.
            DailyLoginRewardsData ret = FindByPK(day);

            return ret;
        }
    }

    public class DailyLoginRewardsData
    {
        [JsonProperty("day")]
        public int Day;

        [JsonProperty("daily_reward")]
        public List<GamedataKeyValueStringInteger> Rewards;

        [JsonProperty("product")]
        public string Chest;

        /// <summary>
        /// Returns null when there is no chest and no rewards, or when the first reward key is
        /// unknown to Consumables. Example: Chest "box" with league 2 gives key "box_2", quantity
        /// 1, type Chest.
        /// </summary>
        public ProductDrop GetRewardDrop() {
            if(!String.IsNullOrEmpty(Chest)) {
                return new ProductDrop(){ Key = Chest + "_" + ClientManager.Instance.UserStat.League, Quantity = 1, Type = (int)Consumables.Types.Chest};
            } else if(Rewards != null && Rewards.Count > 0 ) {
                IConsumable c = Consumables.FindItemByKey(Rewards[0].Key);
                if(c == null) {
                    return null;
                }
                return new ProductDrop(){ Key = Rewards[0].Key, Quantity = Rewards[0].GetValue(), Type = (int)c.ConsumableType()};
            }

            return null;
        }
    }
}
