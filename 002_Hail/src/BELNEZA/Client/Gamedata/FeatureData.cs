/*
 * Looks up feature unlock rows by id. Each row holds localization ids for a title and a
 * description, plus the level and league values read from the JSON.
 */
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	public partial class FeatureUnlockWrapper : BaseGameData<FeatureData, string>
	{
		public FeatureData GetFeatureDataForID(string featureId)
		{
			return FindByPK(featureId);
		}
	}

	public class FeatureData
	{
		[JsonProperty("id")]
		public string ID;
		[JsonProperty("title")]
		public string TITLE_ID;
		[JsonProperty("desc")]
		public string DESC_ID;
		/// <summary>
		/// Both stay 0 when a JSON row omits them.
		/// </summary>
		[JsonProperty("level")]
		public int Level;
		[JsonProperty("league")]
		public int League;
	}
}
