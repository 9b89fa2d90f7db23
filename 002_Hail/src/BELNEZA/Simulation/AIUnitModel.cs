/*
 * Holds one unit definition read by Newtonsoft.Json from short keys; AIUnitData passes its
 * StatsJSON to AgentData.CreateAgent to build the unit's agent data.
 */
using Newtonsoft.Json;

namespace BELNEZA.Simulation
{
    public class AIUnitModel
    {
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("ch")]
        public string Character;

        [JsonProperty("pr")]
        public string Program;
        
        [JsonProperty("stats")]
        public string StatsJSON;

        [JsonProperty("gr")]
        public string GrowthFormula;

        [JsonProperty("sip")]
        public string RangeIndicatorPrefab;

        [JsonProperty("hbs")]
        public int HealthBarSize;
    }
}
