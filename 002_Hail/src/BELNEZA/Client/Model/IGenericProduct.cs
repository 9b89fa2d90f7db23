/*
 * Getter-only product record with a float price, whose currency and consumable are both
 * Consumables.Types values.
 */
namespace BELNEZA.Client.Model
{
	public interface IGenericProduct
	{
		// Attributes
		string GenericProductID { get; }
		float GenericProductPrice { get; }
		string ItemID { get; }
		Consumables.Types GenericProductCurrencyType { get; }
		Consumables.Types GenericProductConsumableType { get; }
		Gamedata.IConsumable GenericProductGetConsumble { get; }
	}
}
