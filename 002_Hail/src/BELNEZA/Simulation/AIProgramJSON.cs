/*
 * Two shapes of AI program module. AIProgramData is read from JSON using short keys mapped by
 * Newtonsoft attributes, such as "ctype" to And and "spc" to Special, and keeps its conditions and
 * commands as strings. AIProgramModules pairs an ID with built command objects.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Simulation
{
    public class AIProgramData
    {
        [JsonProperty(PropertyName = "id")]
        public string ID;
        /// <summary>
        /// Keys missing from the JSON leave their fields at the default, so an absent list is null
        /// rather than empty.
        /// </summary>
        [JsonProperty(PropertyName = "andcond")]
        public List<string> AndConditions;
        [JsonProperty(PropertyName = "orcond")]
        public List<string> OrConditions;
        [JsonProperty(PropertyName = "cond")]
        public List<string> Condition;
        [JsonProperty(PropertyName = "ctype")]
        public bool And;
        [JsonProperty(PropertyName = "order")]
        public int Order;
        [JsonProperty(PropertyName = "spc")]
        public int Special;
        [JsonProperty(PropertyName = "state")]
        public int State;
        [JsonProperty(PropertyName = "commands")]
        public List<string> Commands;
        [JsonProperty(PropertyName = "bypass")]
        public bool Bypass;
    }

    public class AIProgramModules
    {
        public string ID;
        /// <summary>
        /// Starts as an empty list, so commands can be added without a null check.
        /// </summary>
        public List<AICommandBase> Commands = new List<AICommandBase>();
    }
}
