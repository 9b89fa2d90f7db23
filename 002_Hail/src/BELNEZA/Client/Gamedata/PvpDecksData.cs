/*
 * Declares the PvP deck records and their string-keyed table. Each deck lists card IDs, tower IDs
 * and the league number read from "req".
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
    public class PvpDecksDataWrapper : BaseGameData<PvpDecksData, string>
    {
    }

    public class PvpDecksData
    {
        [JsonProperty("id")]
        public string Id;

        [JsonProperty("req")]
        public int LeagueRequired;

        [JsonProperty("cards")]
        public List<string> Cards;

        [JsonProperty("towers")]
        public List<string> Tower;
    }
}
