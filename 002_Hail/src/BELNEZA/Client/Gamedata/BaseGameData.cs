using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	/// <summary>
	/// One game data table, read from a JSON array of rows. A row's key is its first JSON field,
	/// base-class fields first; keys match when equal or when their invariant texts are equal.
	/// </summary>
	[JsonConverter(typeof(BaseGameDataConverter))]
	public class BaseGameData<TItem, TKey>
	{
		private static readonly MemberInfo _keyMember = FindKeyMember();

		public List<TItem> Items = new List<TItem>();

		/// <summary>
		/// The first row with the key, or null when there is none.
		/// </summary>
		public TItem FindByPK(TKey key)
		{
			for (int i = 0; i < Items.Count; i++)
			{
				if (KeyMatches(Items[i], key))
				{
					return Items[i];
				}
			}
			return default(TItem);
		}

		/// <summary>
		/// Every row with the key, in table order; empty when there is none.
		/// </summary>
		public List<TItem> FindMultipleByPK(TKey key)
		{
			return Items.FindAll(item => KeyMatches(item, key));
		}

		private static bool KeyMatches(TItem item, TKey key)
		{
			object value = _keyMember is FieldInfo ? ((FieldInfo)_keyMember).GetValue(item) : ((PropertyInfo)_keyMember).GetValue(item);
			return Equals(value, key) || (value != null && key != null && Convert.ToString(value, CultureInfo.InvariantCulture) == Convert.ToString(key, CultureInfo.InvariantCulture));
		}

		private static MemberInfo FindKeyMember()
		{
			List<Type> chain = new List<Type>();
			for (Type t = typeof(TItem); t != null && t != typeof(object); t = t.BaseType)
			{
				chain.Insert(0, t);
			}
			BindingFlags flags = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly;
			foreach (Type t in chain)
			{
				MemberInfo member = t.GetFields(flags).Cast<MemberInfo>().Concat(t.GetProperties(flags))
					.Where(m => m.IsDefined(typeof(JsonPropertyAttribute), false)).OrderBy(m => m.MetadataToken).FirstOrDefault();
				if (member != null)
				{
					return member;
				}
			}
			throw new InvalidOperationException(typeof(TItem).Name + " has no JSON field to key its rows by");
		}
	}

	/// <summary>
	/// Reads a table from a JSON array of rows and writes it back as one.
	/// </summary>
	public class BaseGameDataConverter : JsonConverter
	{
		public override bool CanConvert(Type objectType)
		{
			return true;
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}
			object table = existingValue ?? Activator.CreateInstance(objectType);
			FieldInfo items = objectType.GetField("Items");
			items.SetValue(table, serializer.Deserialize(reader, items.FieldType));
			return table;
		}

		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			serializer.Serialize(writer, value.GetType().GetField("Items").GetValue(value));
		}
	}
}
