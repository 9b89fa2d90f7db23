/*
 * Specializes the checkout popup for chests. Its SetView replaces the base one entirely: instead
 * of a title and description, it shows the chest icon, the price and the guaranteed contents. The
 * contents come from the ChestData for the product. Each rarity with a positive guaranteed count
 * gets a loaded CardRarityAmount entry under the rarities container, and the rarity block is
 * hidden when that container ends up empty.
 */
namespace Hail.UI
{
	using BELNEZA.Client;
	using UnityEngine;
	using UnityEngine.UI;
	using TMPro;
	using Model = BELNEZA.Client.Model;
	
	//------------------------------------------------------------
	public class StoreChestCheckoutPopupController:StoreCheckoutPopupController
	{
		[SerializeField] private Image _ChestIcon;
		[SerializeField] private TextMeshProUGUI _GuaranteedCurrencyText;
		[SerializeField] private TextMeshProUGUI _GuaranteedCardsText;
		[SerializeField] private Transform _GuaranteedRaritiesContainer;
		[SerializeField] private GameObject _GuaranteedRarityObject;
		
		//-------------------------------------------------
		
		public void Init(StoreProduct product, System.Action buyCallback) {
			base.Init(product, buyCallback);
		}

		private string GetChestImage(string chestId)
		{
			// Drops the last '_' segment and swaps store for pvp, so store_chest_2 becomes
			// PVP/pf_icon_pvp_chest. The id must contain '_', because otherwise LastIndexOf
			// returns -1 and Substring throws.
			int indexOfSeparator = chestId.LastIndexOf('_');
			string icon = chestId.Substring(0, indexOfSeparator);
			icon = icon.Replace("store", "pvp");
			return "PVP/pf_icon_" + icon;
		}
		//--------------------------------------------------
		
		protected override void SetView(StoreProduct product, DecoratorConfig config) {
			if (_ChestIcon != null)
			{
				Sprite chestSprite = null;
				// The large image named by the product view is tried first. The id-derived icon is
				// the fallback when there is no view image or when that sprite fails to load.
				if (config.ProductView != null && !string.IsNullOrEmpty(config.ProductView.Image))
				{
					string chestImagePath = "Hail/CommonIcons/PVP/pf_" + config.ProductView.Image + "_large";
					chestSprite = UIPrefabsManager.LoadSprite(chestImagePath);
				}
				if (chestSprite == null)
				{
					chestSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/" + GetChestImage(product.Id));
				}

				_ChestIcon.sprite = chestSprite;
			}
			
			_Button.SetText(StoreUtilities.FormatPrice(product));
			_Button.SetTextMaterial(StoreUtilities.GetPriceMaterialStyle(product));

			ChestData data = ChestData.GetChestDataForProduct((Model.Product)product.ProductObj);
			if (data != null)
			{
				if (_GuaranteedCurrencyText != null)
				{
					_GuaranteedCurrencyText.text = data.SoftCurrency;
				}
				if (_GuaranteedCardsText != null)
				{
					_GuaranteedCardsText.text = data.TotalCards.ToString();
				}
				if (_GuaranteedRaritiesContainer != null && data.GuaranteedCountForRarity != null && data.GuaranteedCountForRarity.Length > 0)
				{
					for (int i = 0; i < data.GuaranteedCountForRarity.Length; ++i)
					{
						if (data.GuaranteedCountForRarity[i] <= 0)
						{
							continue;
						}
						CardRarityAmountController rarityObject = UIPrefabsManager.Load<CardRarityAmountController>("Hail/2.0_MainHub/CardRarityAmount");
						rarityObject.transform.SetParent(_GuaranteedRaritiesContainer.transform, false);
						// The array index is the rarity: index i is cast to RarityTypes, so the
						// array order must follow the order of that enum.
						rarityObject.Init((GameplayCommon.RarityTypes)i, data.GuaranteedCountForRarity[i]);
					}
				}

				if (_GuaranteedRaritiesContainer.childCount <= 0)
				{
					_GuaranteedRarityObject.SetActive(false);
				}
			}
		}
	}
}
