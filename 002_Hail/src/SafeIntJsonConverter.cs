/*
 * Lets Json.NET read and write SafeInt and SafeInt? as a plain JSON integer.
 */
using System;
using Newtonsoft.Json;
using BELNEZA.Keystone;

public class SafeIntJsonConverter : JsonConverter
{
	public SafeIntJsonConverter ()
	{
	}

	public override void WriteJson (JsonWriter writer, object value, JsonSerializer serializer)
	{
		writer.WriteValue (((SafeInt)value).GetValue());
	}

	public override object ReadJson (JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
	{
		// A JSON null gives SafeInt 0, or null for SafeInt?. Other values go through
		// Convert.ToInt32, which rounds 2.7 to 3 and throws past the int range.
		if (reader.Value == null) return objectType == typeof(SafeInt) ? new SafeInt (0) : (object)null;
		return new SafeInt (Convert.ToInt32 (reader.Value));
	}

	public override bool CanConvert (Type objectType)
	{
		return objectType.Equals (typeof(SafeInt)) || objectType.Equals (typeof(SafeInt?));
	}
}
