using System.Collections.Generic;
using Newtonsoft.Json;

namespace BELNEZA.Client.Model
{
	/// <summary>
	/// One of the player's decks, as card ids.
	/// </summary>
	public class UserDeck
	{
		[JsonProperty("id")]
		public int ID;
		[JsonProperty("name")]
		public string Name;
		[JsonProperty("cards")]
		public List<string> Cards;
		[JsonProperty("towers")]
		public List<string> Towers;
		[JsonProperty("abilities")]
		public List<string> Abilities;
	}

	/// <summary>
	/// The envelope's "deck": the player's decks and which one is selected.
	/// </summary>
	public class Deck
	{
		[JsonProperty("selected_deck")]
		public int SelectedDeck;
		[JsonProperty("decks")]
		public List<UserDeck> Decks;
	}
}
