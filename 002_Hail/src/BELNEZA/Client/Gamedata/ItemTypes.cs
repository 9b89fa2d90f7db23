using Newtonsoft.Json;

namespace BELNEZA.Client.Gamedata
{
	public class ItemTypesWrapper : BaseGameData<ItemTypeData, int>
	{
	}

	/// <summary>
	/// A kind of item that is not a card (currencies, chests, experience), keyed by its
	/// Consumables.Types number; Key is the item key rewards use for it.
	/// </summary>
	public class ItemTypeData : IConsumable
	{
		[JsonProperty("id")]
		public int ID;
		[JsonProperty("key")]
		public string Key;
		[JsonProperty("icon")]
		public string Icon;
		[JsonProperty("name")]
		public string Name;
		[JsonProperty("desc")]
		public string Description;

		public string GetID()
		{
			return Key;
		}

		public Consumables.Types ConsumableType()
		{
			return (Consumables.Types)ID;
		}

		public string GetIcon()
		{
			return Icon;
		}

		public int GetQuantity()
		{
			return 0;
		}

		public string GetLocalizedName()
		{
			return LocalizationManager.Instance.Localize(Name);
		}

		public string GetLocalizedDescription()
		{
			return LocalizationManager.Instance.Localize(Description);
		}

		public int GetSellValue()
		{
			return 0;
		}
	}
}
