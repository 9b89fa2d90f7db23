using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Model
{
	/// <summary>
	/// The player's progress on one achievement or quest.
	/// </summary>
	public partial class Achievement
	{
		[JsonProperty("id")]
		public string ID;
		[JsonProperty("completed")]
		public bool Completed;
		[JsonProperty("claimed")]
		public bool Claimed;
		[JsonProperty("progress")]
		public int Progress;
		[JsonProperty("total")]
		public int Total;
	}

	/// <summary>
	/// A quest log: its achievements and when it expires (seconds since 1970, UTC).
	/// </summary>
	public class Quest
	{
		[JsonProperty("achievements")]
		public List<Achievement> Achievements;
		[JsonProperty("expires_at")]
		public long ExpiresAt;
	}
}
