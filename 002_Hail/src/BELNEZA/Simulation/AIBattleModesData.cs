/*
 * Holds one battle mode's starting mana, timer, interval and overtime settings as Newtonsoft.Json
 * reads them from short keys; the class carries no logic.
 */
using Newtonsoft.Json;

namespace BELNEZA.Simulation
{
    public class AIBattleModesData
    {
        [JsonProperty("id")]
        public string Mode;

        [JsonProperty("im")]
        public int InitialMana;

        [JsonProperty("rt")]
        public int RegularTimer;

        [JsonProperty("et")]
        public int EscalationTimer;

        [JsonProperty("mif")]
        public int ManaInterval;

        [JsonProperty("eif")]
        public int EscalationInterval;

        [JsonProperty("ol")]
        public int OvertimeLength;
    }
}
