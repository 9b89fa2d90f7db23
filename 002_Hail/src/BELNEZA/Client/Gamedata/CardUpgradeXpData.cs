/*
 * One level row of XP awarded for upgrading a card, with one value per rarity, read by
 * GetXpReward.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
  /// <summary>
  /// xpdata
  /// </summary>
  public class CardUpgradeXpData
  {
    [JsonProperty("level")]
    public int Level;
    [JsonProperty("xp_com")]
    public int XpCommon;
    [JsonProperty("xp_rar")]
    public int XpRare;
    [JsonProperty("xp_epi")]
    public int XpEpic;
    [JsonProperty("xp_leg")]
    public int XpLegendary;
  }
}
