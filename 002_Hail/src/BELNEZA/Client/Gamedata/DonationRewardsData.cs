/*
 * Looks up per-rarity donation rewards and returns their XP or essence amounts as plain ints.
 */
using Newtonsoft.Json;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata {
    public class DonationRewardsDataWrapper : BaseGameData<DonationRewardsData, int>
    {
        /// <summary>
        /// Both getters find the row keyed by the given rarity and convert its SafeInt field to
        /// int. An unknown rarity yields 0 rather than null, so callers cannot tell a missing row
        /// from a zero reward.
        /// </summary>
        public int GetXpRewardForRarity(int rarity)
        {
            DonationRewardsData ret = FindByPK(rarity);
            if (ret != null)
            {
                return (int)ret.DonationXP;
            }
            return 0;
        }

        public int GetCurrencyRewardForRarity(int rarity)
        {
            DonationRewardsData ret = FindByPK(rarity);
            if (ret != null)
            {
                return (int)ret.DonationEssence;
            }
            return 0;
        }
    }
     
    public class DonationRewardsData
    {
        [JsonProperty("donation_rarity")]
        public int DonationRarity;

        [JsonProperty("donation_xp")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt DonationXP;

        [JsonProperty("donation_essence")]
        [JsonConverter(typeof(SafeIntJsonConverter))]
        public SafeInt DonationEssence;
    }
}
