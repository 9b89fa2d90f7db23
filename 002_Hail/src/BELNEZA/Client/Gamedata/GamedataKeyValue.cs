using System.Globalization;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	/// <summary>
	/// A key with an amount; the amount is kept as the text the data holds.
	/// </summary>
	public class GamedataKeyValueStringInteger
	{
		[JsonProperty("key")]
		public string Key;
		[JsonProperty("value")]
		public string _value;

		public int GetValue()
		{
			return int.Parse(_value, CultureInfo.InvariantCulture);
		}
	}

	public class GamedataKeyValueStringFloat
	{
		[JsonProperty("key")]
		public string Key;
		[JsonProperty("value")]
		public string _value;

		public float GetValue()
		{
			return float.Parse(_value, CultureInfo.InvariantCulture);
		}
	}
}
