/*
 * Holds login bonus rows, each tied to a number of login days, and finds either the bonus for an
 * exact day count or the next one still ahead.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata {
    public class LoginBonusRewardsDataWrapper : BaseGameData<LoginBonusRewardsData, int>
    {
        /// <summary>
        /// Returns the first row whose RequiredDays equals days. Returns null when none matches or
        /// when Items is null.
        /// </summary>
        public LoginBonusRewardsData GetBonusRewardForCount(int days)
        {
            LoginBonusRewardsData ret = null;
            if (Items != null)
            {
                foreach (LoginBonusRewardsData data in Items)
                {
                    if (days == data.RequiredDays)
                    {
                        ret = data;
                        break;
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Returns the first row in Items order with RequiredDays above days, so rows must be
        /// stored in ascending order. Example: with rows for 3, 7 and 14 days, days 7 gives the 14
        /// row and days 14 gives null.
        /// </summary>
        public LoginBonusRewardsData GetNextBonusReward(int days)
        {
            LoginBonusRewardsData ret = null;
            if (Items != null)
            {
                foreach (LoginBonusRewardsData data in Items)
                {
                    if (days < data.RequiredDays)
                    {
                        ret = data;
                        break;
                    }
                }
            }
            return ret;
        }
    }

    public class LoginBonusRewardsData
    {
        [JsonProperty("required_days")]
        public int RequiredDays;

        [JsonProperty("login_bonus")]
        public List<GamedataKeyValueStringInteger> Rewards;
    }
}
