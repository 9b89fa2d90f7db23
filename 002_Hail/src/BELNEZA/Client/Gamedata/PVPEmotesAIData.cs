/*
 * Declares rules for PvP emote AI. Each rule has an event, a condition built from a variable,
 * operator, value and targets, and response emotes with delays and an interval.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata {
    public class PVPEmotesAIWrapper : BaseGameData<PVPEmotesAIData, string>
    {
    }

    public class PVPEmotesAIData
    {
        [JsonProperty("action_id")]
        public string ActionID;

        [JsonProperty("event")]
        public string Event;

        [JsonProperty("condition_var")]
        public string ConditionVariable;

        [JsonProperty("condition_op")]
        public string ConditionOperator;

        [JsonProperty("condition_val")]
        public string ConditionValue;

        /// <summary>
        /// The initial values, 10 for Interval and empty lists for the fields below, remain when
        /// the JSON omits those keys.
        /// </summary>
        [JsonProperty("interval")]
        public float  Interval = 10f;

        [JsonProperty("condition_targ")]
        public List<string> ConditionTargets = new List<string>();

        [JsonProperty("res_emote_id")]
        public List<GamedataKeyValueStringInteger> ResponseEmotes = new List<GamedataKeyValueStringInteger>();

        [JsonProperty("delay")]
        public List<float> Delay = new List<float>();
    }
}
