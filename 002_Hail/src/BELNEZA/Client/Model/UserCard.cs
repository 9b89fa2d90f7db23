using System.Collections.Generic;
using Newtonsoft.Json;
using BELNEZA.Keystone;

namespace BELNEZA.Client.Model
{
	/// <summary>
	/// A card the player owns: its level and the copies gathered toward the next one.
	/// </summary>
	public class UserCard
	{
		[JsonProperty("id")]
		public string ID;
		[JsonProperty("level")]
		public SafeInt Level = 1;
		[JsonProperty("acc")]
		public int Accumulated;

		[JsonIgnore]
		public CardModel Model
		{
			get { return GamedataManager.Instance.Gamedata.Cards.GetCardModelByID(ID); }
		}

		public static UserCard CopyCard(UserCard card)
		{
			return new UserCard { ID = card.ID, Level = card.Level, Accumulated = card.Accumulated };
		}
	}

	/// <summary>
	/// The envelope's "cards": every card the player owns.
	/// </summary>
	public class Card
	{
		[JsonProperty("cards")]
		public List<UserCard> Cards;
	}
}
