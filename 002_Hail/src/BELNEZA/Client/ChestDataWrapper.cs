using Newtonsoft.Json;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.Services;

namespace BELNEZA.Client
{
  public class ChestDataWrapper
  {
    [JsonProperty("chest")]
    public ChestData ChestData;
  }

  public class ChestData
  {
    [JsonProperty("sc")]
    public string SoftCurrency;
    [JsonProperty("t_cards")]
    public int TotalCards; // total number of cards to award
    /// <summary>
    /// One count per rarity, indexed by rarity.
    /// </summary>
    [JsonProperty("g_rar")]
    public int[] GuaranteedCountForRarity; // the number of cards you are guranteed to get for a specific rarity

    /// <summary>
    /// Reads chest rules from the product payload's "chest" object; returns null when the product,
    /// payload or parse result is missing.
    /// </summary>
    public static ChestData GetChestDataForProduct(Product product)
    {
      if (product != null && product.Payload != null)
      {
        string payload = product.Payload.ToString();
        if (!string.IsNullOrEmpty(payload))
        {
          ChestDataWrapper cdw = Newtonsoft.Json.JsonConvert.DeserializeObject<ChestDataWrapper>(payload);
          if (cdw == null)
          {
            return null;
          }

          return cdw.ChestData;
        }
      }

      return null;
    }
  }
}
