/*
 * Deserializes one card definition from server gamedata using short JSON keys, keeping its numeric
 * fields in SafeInt through a custom converter. It carries display data, bot AI hints, the units
 * it summons with counts and level offsets, and timing values. RarityType and an availability
 * state are derived from its numbers. As an IConsumable it reports itself as a Card with zero
 * quantity and zero sell value.
 */
using Newtonsoft.Json;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone;

/// <summary>
/// server
/// </summary>
public class CardModel : IConsumable
{
  [JsonProperty("id")]
  public string ID;
  [JsonProperty("i")]
  public string Icon;
  [JsonProperty("elite")]
  public bool IsElite;
  [JsonProperty("ln")]
  public string LocalizationName;
  [JsonProperty("ld")]
  public string LocalizationDescription;
  [JsonProperty("d")]
  [JsonConverter(typeof(SafeIntJsonConverter))]
  public SafeInt AvailableDate;
  [JsonProperty("t")]
  public GameplayCommon.CardTypes CardType;
  [JsonProperty("fs")]
  public bool FreeSpawn;
  [JsonProperty("rarity")]
  [JsonConverter(typeof(SafeIntJsonConverter))]
  public SafeInt Rarity;
  /// <summary>
  /// Casts the stored number directly, so a value outside the enum maps to no named rarity.
  /// </summary>
  [JsonIgnore]
  public GameplayCommon.RarityTypes RarityType => (GameplayCommon.RarityTypes)Rarity.GetValue();
  [JsonProperty("c")]
  [JsonConverter(typeof(SafeIntJsonConverter))]
  public SafeInt Cost;
  [JsonProperty("ss")]
  public System.Collections.Generic.List<string> StatsToShow;
  [JsonProperty("ssp")]
  public System.Collections.Generic.List<string> StatsToShowPreview;
  [JsonProperty("sspu")]
  public System.Collections.Generic.List<string> StatsToShowPopup;
  [JsonProperty("ssfte")]
  public System.Collections.Generic.List<string> StatsToShowFTE;
  [JsonProperty("airoles")]
  public System.Collections.Generic.List<GameplayCommon.BotAIRoles> AIRoles;
  [JsonProperty("aiact")]
  public System.Collections.Generic.List<GameplayCommon.BotAIActions> AIActions;
  /// <summary>
  /// Unit, SummonCount and LevelOffset are parallel lists that CardData reads by index. The last
  /// two may be shorter, in which case 1 summon and no offset apply.
  /// </summary>
  [JsonProperty("un")]
  public System.Collections.Generic.List<string> Unit;
  [JsonProperty("ct")]
  public System.Collections.Generic.List<int> SummonCount;
  [JsonProperty("of")]
  public System.Collections.Generic.List<int> LevelOffset;
  [JsonProperty("lo")]
  public string Layout;
  [JsonProperty("st")]
  [JsonConverter(typeof(SafeIntJsonConverter))]
  public SafeInt SpawnInterval;
  [JsonProperty("at")]
  [JsonConverter(typeof(SafeIntJsonConverter))]
  public SafeInt ActInterval;
  [JsonProperty("cd")]
  [JsonConverter(typeof(SafeIntJsonConverter))]
  public SafeInt Cooldown;
  [JsonProperty("sa")]
  public string SpawnAt;
  [JsonProperty("u")]
  [JsonConverter(typeof(SafeIntJsonConverter))]
  public SafeInt ArenaUnlock;
  [JsonProperty("grow")]
  public string GrowthFormula;

  /// <summary>
  /// Recomputed from AvailableDate on each read.
  /// </summary>
  [JsonIgnore]
  public AvailableType AvailableDateType => GetAvailableType();

  /// <summary>
  /// Values match the AvailableDate codes, but GetAvailableType compares the raw numbers and does
  /// not cast.
  /// </summary>
  public enum AvailableType : int
  {
    Hidden = -2,
    Unreleased = -1,
    Available = 0,
    ReleaseDate = 1
  }

  /// <summary>
  /// -2 means hidden, -1 unreleased, 0 available and any positive value a release date. Other
  /// negatives such as -5 fall through to Available.
  /// </summary>
  private AvailableType GetAvailableType()
  {
    if (AvailableDate == -2)
    {
      return AvailableType.Hidden;
    }
    else if (AvailableDate == -1)
    {
      return AvailableType.Unreleased;
    }
    else if (AvailableDate == 0)
    {
      return AvailableType.Available;
    }
    else if (AvailableDate > 0)
    {
      return AvailableType.ReleaseDate;
    }

    return AvailableType.Available;
  }

  public string GetID()
  {
    return ID;
  }

  public BELNEZA.Client.Consumables.Types ConsumableType()
  {
    return BELNEZA.Client.Consumables.Types.Card;
  }

  public string GetIcon()
  {
    return Icon;
  }

  public int GetQuantity()
  {
    return 0;
  }

  public string GetLocalizedName()
  {
    return LocalizationManager.Instance.Localize(LocalizationName);
  }

  public string GetLocalizedDescription()
  {
    return LocalizationManager.Instance.Localize(LocalizationDescription);
  }

  public int GetSellValue()
  {
    return 0;
  }
}
