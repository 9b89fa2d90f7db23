/*
 * One level row of duplicate cards needed per rarity. The wrapper treats the first -1 in a column
 * as past that rarity's max level.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
  public class CardLevelRequirementsData
  {
    [JsonProperty("level")]
    public int Level;
    [JsonProperty("req_com")]
    public int RequiredDuplicatesCommon;
    [JsonProperty("req_rar")]
    public int RequiredDuplicatesRare;
    [JsonProperty("req_epi")]
    public int RequiredDuplicatesEpic;
    [JsonProperty("req_leg")]
    public int RequiredDuplicatesLegendary;
  }
}
