/*
 * Shape of a chat message reply from JSON, with a daily donation count.
 */
using Newtonsoft.Json;
using BELNEZA.Client.Model;

namespace BELNEZA.Client.Service
{
	public class ChatMessageResponseWrapper
	{
		[JsonProperty("message")]
		public ChatMessage Message;

		/// <summary>
		/// Keeps int.MinValue when the reply has no daily_donations, so a missing count differs
		/// from zero.
		/// </summary>
		[JsonProperty("daily_donations")]
		public int DailyDonations = int.MinValue;
	}
}
