using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Model
{
	/// <summary>
	/// A letter in the player's mailbox: a message, an invitation or a reward with its items.
	/// </summary>
	public class Gift
	{
		public const string TYPE_PVP_SEASON = "pvp_season";

		[JsonProperty("uid")]
		public string UID;
		[JsonProperty("type")]
		public string Type;
		[JsonProperty("from")]
		public string From;
		[JsonProperty("subject")]
		public string Subject;
		[JsonProperty("msg")]
		public string Message;
		[JsonProperty("product_id")]
		public string ProductId;
		[JsonProperty("items")]
		public List<GiftItem> Items;
		[JsonProperty("payload")]
		public GiftMessagePayload Payload;
		[JsonProperty("ts")]
		public long Timestamp;

		public bool IsPvpSeasonGift()
		{
			return Type == TYPE_PVP_SEASON;
		}

		/// <summary>The date the letter was sent (Timestamp is in ms), in the player's local time.</summary>
		public string FormattedTimestamp()
		{
			return DateTimeOffset.FromUnixTimeMilliseconds(Timestamp).LocalDateTime.ToShortDateString();
		}
	}
}
