/*
 * Fills a chest tooltip with the guaranteed soft currency, the total card count and one row for
 * each rarity that has a guaranteed amount. Rows are rebuilt by clearing the container and then
 * loading a CardRarityAmountController prefab for each positive count. The rarity group is shown
 * only when the container ends up with children. A null chestData leaves every field as it was.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using BELNEZA.Keystone.UI;
using DG.Tweening;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Keystone.Services;

namespace Hail.UI
{
	public class ChestContentsTooltipController : GlobalTooltipController
	{
		[SerializeField] private TextMeshProUGUI _GuaranteedCurrencyText;
		[SerializeField] private TextMeshProUGUI _GuaranteedCardsText;
		[SerializeField] private Transform _GuaranteedRaritiesContainer;

		[SerializeField] private GameObject _RaritiesGroup;

		private string _chestId;

		// Use this for initialization
		public void Init (string chestId, ChestData chestData) 
		{
			_chestId = chestId;

			if (chestData != null)
			{
				if (_GuaranteedCurrencyText != null)
				{
					// Both texts put a TextMeshPro inline sprite tag from the currency sprite
					// asset before the number, so each value is drawn next to an icon.
					_GuaranteedCurrencyText.text = string.Format("<sprite=\"currency\" index={0}>", 0) + chestData.SoftCurrency;
				}

				if (_GuaranteedCardsText != null)
				{
					_GuaranteedCardsText.text = "<sprite=\"currency\" index=15>" + chestData.TotalCards;
				}

				if (_GuaranteedRaritiesContainer != null)
				{
					// Rows from an earlier Init are removed before new ones are added, so repeated
					// calls do not stack rows.
					for (int i = _GuaranteedRaritiesContainer.childCount - 1; i >= 0; i--)
					{
						Destroy(_GuaranteedRaritiesContainer.transform.GetChild(i).gameObject);
					}

					if (chestData.GuaranteedCountForRarity != null && chestData.GuaranteedCountForRarity.Length > 0)
					{
						// The array index is the rarity, so entry i becomes a row for
						// (RarityTypes)i. For example, {0, 2, 1} gives rows for rarities 1 and 2
						// with amounts 2 and 1.
						for (int i = 0; i < chestData.GuaranteedCountForRarity.Length; i++)
						{
							if (chestData.GuaranteedCountForRarity[i] <= 0) continue;

							CardRarityAmountController rarityController = UIPrefabsManager.Load<CardRarityAmountController>("Hail/2.0_MainHub/CardRarityAmount");
							// Passing false keeps the prefab's local layout values instead of
							// keeping its world position.
							rarityController.transform.SetParent(_GuaranteedRaritiesContainer.transform, false);
							rarityController.Init((GameplayCommon.RarityTypes)i, chestData.GuaranteedCountForRarity[i]);
						}
					}

					if (_RaritiesGroup != null) _RaritiesGroup.SetActive(_GuaranteedRaritiesContainer.childCount > 0);
				}
			}
		}
	}
}
