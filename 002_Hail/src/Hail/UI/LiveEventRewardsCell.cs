/*
 * Fills one leaderboard reward tier cell with the rank or rank range, a place icon for the top
 * ranks and a row of reusable drop widgets. Init builds the reward list with the optional reward
 * product first, and SetRewardsGroup turns each entry into a widget view config.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;

namespace Hail.UI
{
	public class LiveEventRewardsCell : ScrollViewCell
	{
		[SerializeField]
		private TMPro.TextMeshProUGUI _PositionText;

		[SerializeField]
		private UnityEngine.UI.Image _PositionIcon;

		[SerializeField]
		private Transform _DropsContainer;

		[SerializeField]
		private int _MaxDrops = 4;

		private List<LiveEventRewardsDropWidget> _dropWidgets = new List<LiveEventRewardsDropWidget>();

		public void Init(LiveOpsEventRewardData rewardData)
		{
			// A single rank shows one number; a range such as From 4, To 10 shows "4 - 10".
			if (rewardData.From == rewardData.To)
			{
				_PositionText.Text(rewardData.From.ToString());
			}
			else
			{
				_PositionText.Text(rewardData.From + " - " + rewardData.To);
			}

			if (_PositionIcon != null)
			{
				// Only tiers whose first rank is at most 3 get a place icon, loaded by appending
				// From to the sprite path.
				if (rewardData.From <= 3)
				{
					var sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/Leaderboards/icon_leaderboard_place_" + rewardData.From, false, false, false);
					if (sprite != null)
					{
						_PositionIcon.sprite = sprite;
						_PositionIcon.gameObject.SetActive(true);
					}
				}
				else
				{
					_PositionIcon.gameObject.SetActive(false);
				}
			}

			// The cell creates _MaxDrops widgets once and reuses them when it is filled again, so
			// rewards beyond that count are not shown.
			if (_dropWidgets.Count <= 0)
			{
				for (int i = 0; i < _MaxDrops; ++i)
				{
					var widget = UIPrefabsManager.Load<LiveEventRewardsDropWidget>("Hail/14.0_Events/EventRewardsDropWidget", false, false, false);
					widget.transform.SetParent(_DropsContainer, false);
					_dropWidgets.Add(widget);
				}
			}

			GamedataKeyValueStringInteger rewardProduct = null;
			var itemRewardList = new List<GamedataKeyValueStringInteger>(rewardData.RewardItemList);
			if (!string.IsNullOrEmpty(rewardData.RewardProduct))
			{
				// The product counts as one unit and goes to the front of the list, so it takes
				// the first widget.
				rewardProduct = new GamedataKeyValueStringInteger()
				{
					Key = rewardData.RewardProduct,
					_value = "1"
				};
				itemRewardList.Insert(0, rewardProduct);
			}
			SetRewardsGroup(itemRewardList);
		}

		private void SetRewardsGroup(List<GamedataKeyValueStringInteger> rewardList)
		{
			var viewProvider = ServiceLocator.Get<IStoreProductViewsProvider>();

			var viewConfigs = new List<LiveEventRewardsDropWidget.ViewConfig>();
			for (int i = 0; i < rewardList.Count; ++i)
			{
				// A store product view is tried first; a null result falls back to the consumable
				// item lookup.
				var config = LiveEventRewardsDropWidget.GetDropConfigForProduct(viewProvider, rewardList[i]);
				if (config == null)
				{
					config = LiveEventRewardsDropWidget.GetDropConfigForItem(rewardList[i]);
				}
				viewConfigs.Add(config);
			}

			// Unused widgets are hidden: three rewards with four widgets leave the fourth
			// inactive.
			for (int i = 0; i < _dropWidgets.Count; ++i)
			{
				if (i < viewConfigs.Count)
				{
					_dropWidgets[i].gameObject.SetActive(true);
					_dropWidgets[i].Init(viewConfigs[i]);
				}
				else
				{
					_dropWidgets[i].gameObject.SetActive(false);
				}
			}
		}
	}
}
