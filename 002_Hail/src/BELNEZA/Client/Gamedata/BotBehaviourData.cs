/*
 * Holds one bot behaviour row keyed by string id: action frequency and initial card wait.
 */
using Newtonsoft.Json;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Gamedata
{
  /// <summary>
  /// Gamedata
  /// </summary>
  public class BotBehaviourData
  {
    [JsonProperty("id")]
    public string Id;
    [JsonProperty("action_freq")]
    public float ActionFrequency;
    [JsonProperty("card_wait")]
    public int InitialCardWait;
  }
}
