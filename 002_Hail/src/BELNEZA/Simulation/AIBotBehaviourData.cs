using Newtonsoft.Json;

namespace BELNEZA.Simulation
{
    /// <summary>
    /// Per-bot pacing settings. ActionFrequency is in seconds, and InitialCardWait counts opponent
    /// cards.
    /// </summary>
    public class AIBotBehaviourData
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("action_freq")]
        public float ActionFrequency;

        [JsonProperty("card_wait")]
        public int InitialCardWait; // dont act till opponent plays a card
    }
}
