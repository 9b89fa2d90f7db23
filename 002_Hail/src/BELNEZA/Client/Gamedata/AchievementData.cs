/*
 * Describes one achievement definition loaded from gamedata JSON. It holds a prerequisite,
 * category, display text, reset frequency, free-form conditions, rewards and platform references,
 * and rewards are stored as raw key/value rows that are converted into consumables when read.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using BELNEZA.Client.Model;

namespace BELNEZA.Client.Gamedata
{
  public class AchievementData
  {
    [JsonProperty("id")]
    public string Id;
    /// <summary>
    /// Id of another achievement that must be completed first; AchievementsWrapper hides this one
    /// until then.
    /// </summary>
    [JsonProperty("prereq")]
    public string Prereq;
    
    [JsonProperty("q_type")]
    public AchievementType Type;
    [JsonProperty("cat")]
    public string Category;
    [JsonProperty("scene")]
    public string Scene;
    
    [JsonProperty("title")]
    public string Title;
    [JsonProperty("desc")]
    public string Description;
    [JsonProperty("icon")]
    public string Icon;
    
    /// <summary>
    /// GetAchievements keeps only definitions where this is null.
    /// </summary>
    [JsonProperty("reset_freq")]
    public string ResetFreq;

    [JsonProperty("conditions")]
    public Dictionary<string, object> Conditions;

    [JsonProperty("rewards")]
    public List<GamedataKeyValueStringInteger> _rewards;
    /// <summary>
    /// Calls GetRewardConsumables on every read; nothing is cached here.
    /// </summary>
    public List<IConsumable> Rewards => Consumables.GetRewardConsumables(_rewards);

    [JsonProperty("product_reward")]
    public string ProductReward;

    [JsonProperty("gamecenter_ref")]
    public string GameCenterRef;
    [JsonProperty("googleplay_ref")]
    public string GooglePlayRef;

    [JsonProperty("guild_xp")]
    public int GuildXp;
  }
}
