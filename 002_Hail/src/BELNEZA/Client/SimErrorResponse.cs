/*
 * Maps an error reply: its error message list and match id.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace BELNEZA.Client
{
  public class SimErrorResponse
  {
    [JsonProperty("errors")]
    public List<string> Errors;
    [JsonProperty("match_id")]
    public string MatchId;
  }
}
