using BELNEZA.Client.Gamedata;

namespace BELNEZA.Client
{
	/// <summary>
	/// The kinds of items and the lookups from an item key to the game data that describes it.
	/// </summary>
	public partial class Consumables
	{
		/// <summary>
		/// The numbers are the ones drops, products and the item types table carry.
		/// </summary>
		public enum Types
		{
			SoftCurrency = 0,
			HardCurrency = 1,
			Chest = 2,
			Card = 3,
			PrismCurrency = 4,
			Recipe = 5,
			Gem = 6,
			Ability = 7,
			TeamXP = 8,
			GuildXP = 9,
			InAppPurchase = 19
		}

		/// <summary>
		/// The card with that id, else the item type with that key; null when neither exists.
		/// </summary>
		public static IConsumable FindItemByKey(string key)
		{
			GamedataWrapper gamedata = GamedataManager.Instance.Gamedata;
			CardModel card = gamedata.Cards.FindByPK(key);
			if (card != null)
			{
				return card;
			}
			return gamedata.ItemTypes.Items.Find(item => item.Key == key);
		}

		public static Types GetType(int type)
		{
			return (Types)type;
		}
	}
}
