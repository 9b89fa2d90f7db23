/*
 * One level row of soft currency cost per rarity. The wrapper treats the first -1 in a column as
 * past that rarity's max level.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
  public class CardCostRequirementsData
  {
    [JsonProperty("level")]
    public int Level;
    [JsonProperty("req_com")]
    public int RequiredCurrencyCommon;
    [JsonProperty("req_rar")]
    public int RequiredCurrencyRare;
    [JsonProperty("req_epi")]
    public int RequiredCurrencyEpic;
    [JsonProperty("req_leg")]
    public int RequiredCurrencyLegendary;
  }
}
