/*
 * Server instance of a live-ops event that carries its own id, the user's rank, and start and end
 * times. GetEventData uses GamedataID as the primary key into the LiveOpsEvents gamedata table to
 * fetch the event's static definition.
 */
using Newtonsoft.Json;
using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client.Model
{
    public class LiveOpsEvent
    {
        #region Properties
        [JsonProperty( "_id" )]
        public string InstanceId;

        [JsonProperty( "gamedata_id" )]
        public string GamedataID;

        [JsonProperty( "user_rank" )]
        public int UserRank;

        [JsonProperty( "start_time" )]
        public int StartTime;

        [JsonProperty( "end_time" )]
        public int EndTime;

        #endregion

        #region Methods
        //Convenience methods
        public LiveOpsEventData GetEventData()
        {
            return GamedataManager.Instance.Gamedata.LiveOpsEvents.FindByPK( this.GamedataID );
        }
        #endregion
    }
}
