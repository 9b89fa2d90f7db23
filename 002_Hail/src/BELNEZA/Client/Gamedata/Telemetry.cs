/*
 * Reports whether a telemetry entry is enabled by finding the records for an ID and sampling
 * randomly against each record's frequency.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;

namespace BELNEZA.Client.Gamedata
{
    public class TelemetryWrapper : BaseGameData<TelemetryData, string>
    {
        public bool GetEnabled(string id, string e_id = null)
        {
            List<TelemetryData> items = FindMultipleByPK(id);
            // An ID with no records counts as disabled.
            if(items == null)
            {
                return false;
            }

            foreach (TelemetryData data in items)
            {
                // e_id must equal event_id exactly, and two nulls count as equal. frequency is per
                // thousand, so 250 passes on about a quarter of calls and 1000 always passes.
                if (string.Equals(e_id, data.event_id) && Random.Range(0.0f, 1.0f) * 1000 <= data.frequency)
                {
                    return true;
                }
            }

            return false;
        }
    }

    public class TelemetryData
    {
        [JsonProperty("id")]
        public string ID;

        [JsonProperty("e_id")]
        public string event_id;

        [JsonProperty("freq")]
        public int frequency;
    }
}
