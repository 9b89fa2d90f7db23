/*
 * Describes store catalog entries and turns their fields into display text. Names and descriptions
 * go through the localization service, and the icon becomes a resource path. Product contents
 * arrive as an untyped JSON value and are parsed into a ProductContents list on demand.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using BELNEZA.Keystone.Services;

namespace BELNEZA.Client.Gamedata
{
  /// <summary>
  /// product
  /// </summary>
  public class CatalogData
  {
    [JsonProperty("id")]
    public string ID;
    [JsonProperty("product_id")]
    public string ProductId;
    [JsonProperty("orig_prod")]
    public string OriginalProduct;
    [JsonProperty("ec_id")]
    public string ECId;
    [JsonProperty("product_desc")]
    public string ProductDesc;
    [JsonProperty("icon")]
    public string Icon;
    [JsonProperty("category")]
    public string Category;
    [JsonProperty("box_name")]
    public string FriendlyName;
    [JsonProperty("box_desc")]
    public string FriendlyDesc;
    [JsonProperty("growth")]
    public string Growth;

    /// <summary>
    /// Pass this to ProductContents.GetProductContents to get typed entries.
    /// </summary>
    [JsonProperty("product_contents")]
    public object ProductContents;

    /// <summary>
    /// The localization provider is fetched from ServiceLocator on each call.
    /// </summary>
    public string GetLocalizedName()
    {
      return ServiceLocator.Get<ILocalizationProvider>().Localize(FriendlyName);
    }

    public string GetLocalizedDesc()
    {
      return ServiceLocator.Get<ILocalizationProvider>().Localize(FriendlyDesc);
    }

    public string GetLocalizedProductDesc()
    {
      return ServiceLocator.Get<ILocalizationProvider>().Localize(ProductDesc);
    }

    public string GetIconPath()
    {
      // Icon "box_gold" gives "Hail/CommonIcons/box_gold".
      return string.Format("Hail/CommonIcons/{0}", Icon);
    }
  }

  /// <summary>
  /// product_contents type
  /// </summary>
  public class ProductContents
  {
    [JsonProperty("id")]
    public string Id;
    [JsonProperty("value")]
    public string Value;
    [JsonProperty("loc_t")]
    public string TypeLocId; // location in localization files to plug
    [JsonProperty("loc_f")]
    public string LocFormat;

    /// <summary>
    /// Returns null for a null value or empty text. Otherwise it re-parses the value's ToString
    /// text as a JSON list, so JsonConvert throws on text that is not a list.
    /// </summary>
    public static List<ProductContents> GetProductContents(object productContentsObj)
    {
      if (productContentsObj == null)
      {
        return null;
      }

      string jsonProductContents = productContentsObj.ToString();
      if (string.IsNullOrEmpty(jsonProductContents))
      {
        return null;
      }

      List<ProductContents> productContents = Newtonsoft.Json.JsonConvert.DeserializeObject<List<ProductContents>>(jsonProductContents);
      return productContents;
    }
  }
}
