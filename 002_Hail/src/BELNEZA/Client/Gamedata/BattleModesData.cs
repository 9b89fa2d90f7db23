/*
 * Holds one battle mode's tuning row, keyed by mode. It covers starting mana, regular, escalation
 * and overtime lengths in seconds, mana and escalation intervals, and card level lists.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
  public class BattleModesData
  {
    [JsonProperty("id")]
    public DataBattleMode Mode;
    [JsonProperty("im")]
    public int InitialMana;
    [JsonProperty("rt")]
    public int RegularTimer; // Seconds
    [JsonProperty("et")]
    public int EscalationTimer; // Seconds
    [JsonProperty("mif")]
    public int ManaInterval;
    [JsonProperty("eif")]
    public int EscalationInterval;
    [JsonProperty("ol")]
    public int OvertimeLength; // Seconds
    /// <summary>
    /// BattleModesWrapper reads this at index rarity + 1.
    /// </summary>
    [JsonProperty("clo")]
    public List<int> CardLevelOverride;
    [JsonProperty("clm")]
    public List<int> CardLevelMax;
  }
}
