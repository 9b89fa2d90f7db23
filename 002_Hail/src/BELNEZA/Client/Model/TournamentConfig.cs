using UnityEngine;
using Newtonsoft.Json;

namespace BELNEZA.Client.Model
{
	/// <summary>
	/// Model for the TournamentController that contains information about the tournaments.
	/// </summary>
	public class TournamentConfig
	{
		[JsonProperty ("_id")]
		public string ID;

		[JsonProperty ("gamedata_id")]
		public string GamedataID;

		/// <summary>
		/// Start and end are stored as int seconds, the same form as other timestamps in these
		/// models.
		/// </summary>
		[JsonProperty ("start_time")]
		public int StartTime;

		[JsonProperty ("end_time")]
		public int EndTime;

		public TournamentConfig ()
		{
		}
	}
}
