/*
 * Declares treasure records, each pairing an ID with an asset name, and their string-keyed table.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    public class TreasureWrapper : BaseGameData<TreasureData, string>
    {
    }

    public class TreasureData
    {
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("asset")]
        public string AssetName;
    }
}
