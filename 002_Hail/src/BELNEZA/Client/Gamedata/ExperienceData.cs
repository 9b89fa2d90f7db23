using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	/// <summary>
	/// A level row: the level and the experience needed to reach it from the level before.
	/// </summary>
	public class ExperienceData
	{
		[JsonProperty("level")]
		public int Level;
		[JsonProperty("xp_req")]
		public int XpReq;
	}
}
