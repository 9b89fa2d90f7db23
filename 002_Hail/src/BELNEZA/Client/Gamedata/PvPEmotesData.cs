/*
 * Declares the PvP emote records and their string-keyed table; PvPEmotesWrapper adds nothing to
 * BaseGameData.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    public class PvPEmotesWrapper : BaseGameData<PvPEmotesData, string>
    {
    }

    public class PvPEmotesData
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("emote_time")]
        public float EmoteTime;

        [JsonProperty("emote_string")]
        public string EmoteLocId;

        [JsonProperty("emote_prefab")]
        public string EmotePrefab;
    }
}
