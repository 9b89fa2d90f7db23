/*
 * Declares the JSON row shape for ability growth per rarity: level and evolution power weights, a
 * maximum power, and a cost range with an exponent. AbilityGrowthWrapper adds no lookups beyond
 * BaseGameData.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata {
    public class AbilityGrowthWrapper : BaseGameData<AbilityGrowthData, int>
    {
    }

    public class AbilityGrowthData
    {
        [JsonProperty("rarity")]
        public int Rarity;

        [JsonProperty("pow_lv_wt")]
        public float PowerWeightLV;

        [JsonProperty("pow_ev_wt")]
        public float PowerWeightEV;

        [JsonProperty("mx_pow")]
        public float MaxPower;

        [JsonProperty("cost_min")]
        public float MinCost;

        [JsonProperty("cost_max")]
        public float MaxCost;

        [JsonProperty("cost_exp")]
        public float CostExponent;
    }
}
