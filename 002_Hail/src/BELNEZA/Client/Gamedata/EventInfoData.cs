using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	public class EventInfoWrapper : BaseGameData<EventInfoData, string>
	{
		/// <summary>
		/// Every info panel of the event, in table order.
		/// </summary>
		public List<EventInfoData> GetEventInfo(string eventId)
		{
			return FindMultipleByPK(eventId);
		}
	}

	public class EventInfoData
	{
		[JsonProperty("id")]
		public string ID;
		[JsonProperty("header")]
		public string HeaderId;
		[JsonProperty("desc")]
		public string Description;
		[JsonProperty("img")]
		public string ImagePath;
	}
}
