/*
 * Maps the server's "items" list of received achievement ids. Each entry can resolve its static
 * definition through the shared gamedata achievements table.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client
{
  public class AchievementsWrapper
  {
    [JsonProperty("items")]
    public List<AchievementReceived> Achievements;
  }

  public class AchievementReceived
  {
    [JsonProperty("id")]
    public string Id;

    public AchievementReceived()
    {
    }

    public AchievementData GetAchievementData()
    {
      return GamedataManager.Instance.Gamedata.Achievements.FindByPK(Id);
    }
  }
}
