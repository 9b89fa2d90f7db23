/*
 * Lets Newtonsoft.Json read and write SafeFloat values as plain JSON numbers. It unwraps with
 * GetValue on write and parses the token's text into a new SafeFloat on read.
 */
using System;
using Newtonsoft.Json;
using BELNEZA.Keystone;

public class SafeFloatJsonConverter : JsonConverter
{
	public SafeFloatJsonConverter () 
	{
	}

	public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer)
	{
		writer.WriteValue (((SafeFloat)value).GetValue());
	}

	public override object ReadJson (JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		// A null token deserializes to null.
		if (reader.Value == null) return null;
		float safeFloat = float.Parse (reader.Value.ToString());
		return new SafeFloat (safeFloat);
	}

	public override bool CanConvert (Type objectType)
	{
		return objectType.Equals (typeof(SafeFloat));
	}
}
