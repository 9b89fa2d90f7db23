/*
 * Maps a localization ID to its text. LocalizationWrapper adds nothing beyond the shared
 * BaseGameData table.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata {
    public class LocalizationWrapper : BaseGameData<LocalizationData, string>
    {
    }

    public class LocalizationData
    {
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("desc")]
        public string Text;
    }
}
