/*
 * Exposes a consumable's identity, display data, quantity and sell value through getter methods
 * only.
 */
namespace BELNEZA.Client.Gamedata
{
	public interface IConsumable
	{
		// Methods
		string GetID();
		BELNEZA.Client.Consumables.Types ConsumableType();
		string GetIcon();
		int GetQuantity();
		string GetLocalizedName();
		string GetLocalizedDescription();
		int GetSellValue();
	}
}
