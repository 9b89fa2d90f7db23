/*
 * Fills one row with a card rarity and a count: the rarity picks an icon from the global atlas and
 * a localized label, and the amount is shown as plain text.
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
	public class CardRarityAmountController : MonoBehaviour
	{
		[SerializeField] private Image _Icon;
		[SerializeField] private TextMeshProUGUI _TypeText;
		[SerializeField] private TextMeshProUGUI _AmountText;
        // Use this for initialization
        public void Init (GameplayCommon.RarityTypes rarity, int amount) 
		{
			if (_Icon != null)
			{
				// The rarity value is raised by one and padded to two digits, so rarity 0 loads
				// icon_card_rarity_01 and rarity 2 loads icon_card_rarity_03.
				_Icon.sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_card_rarity_" + ((int)rarity + 1).ToString("00"));
			}

			if (_TypeText != null)
			{
				_TypeText.text = UICardUtility.GetLocalizedRarity(rarity);
			}

			if (_AmountText != null)
			{
				_AmountText.text = amount.ToString();
			}
		}
	}
}
