using Newtonsoft.Json;

/// <summary>
/// The JSON defaults of the whole client: the in-memory protected numbers read and write as plain
/// numbers wherever no converter is named.
/// </summary>
public static class JsonConfig
{
	public static void Initialize()
	{
		JsonConvert.DefaultSettings = () => new JsonSerializerSettings {
			Converters = { new SafeIntJsonConverter(), new SafeFloatJsonConverter() }
		};
	}
}
