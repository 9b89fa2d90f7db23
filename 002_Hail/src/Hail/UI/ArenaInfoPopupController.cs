/*
 * Fills an information popup for one PvP league, with an optional season tier, from game data.
 * Init reads a JSON string array from the "league_info_chest_list" constant and joins each name
 * with the league number to look up a product. It turns each product found into a chest config and
 * spawns one chest widget per config under _ChestsGroup. It then fills the per-rarity request and
 * donation counters and the currency reward and daily limit texts, and hands the tier reward
 * widget to SetTierReward. Close shuts any open chest tooltip before the base window close.
 */
using UnityEngine;
using System.Collections.Generic;
using UI;
using System;
using Newtonsoft.Json;
using Game;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.Services;

namespace Hail.UI
{
	public class ArenaInfoPopupController : WindowController
	{
		[SerializeField] private TMPro.TextMeshProUGUI _LeagueNameText;
		[SerializeField] private TMPro.TextMeshProUGUI _RequestsTitleText;
		[SerializeField] private Transform _ChestsGroup;
		[SerializeField] private CardRarityAmountController[] _RequestQuantities;
		[SerializeField] private CardRarityAmountController[] _DonateQuantities;
		[SerializeField] private TMPro.TextMeshProUGUI _CurrencyRewardText;
		[SerializeField] private TMPro.TextMeshProUGUI _CurrencyRewardLimit;
		[SerializeField] private ChestInfoButtonController _TierRewardGroup;

		/// <summary>
		/// Each call spawns new chest widgets under _ChestsGroup, and nothing here removes earlier
		/// ones, so one Init per opened popup keeps the group to a single set.
		/// </summary>
		public void Init(PvpLeagueData leagueInfo, SeasonTiersData tierData)
		{
			//Name
			_LeagueNameText.text = string.Format(LocalizationManager.Instance.Localize("ID_GLOBAL_LEAGUE_FORMAT"), leagueInfo.Number);
			_RequestsTitleText.text = string.Format(LocalizationManager.Instance.Localize("ID_2_3_2_REQUESTS"), leagueInfo.GuildRequestHours);

			List<ChestInfoButtonController.Config> chests = new List<ChestInfoButtonController.Config>();
			string chestListString = GamedataProvider.Gamedata.Constants.GetStringConstant("league_info_chest_list");
			List<string> chestList = JsonConvert.DeserializeObject<List<string>>(chestListString);
			// When deserialization yields null, the chest list stays empty and no chest widgets
			// are spawned.
			if (chestList != null)
			{
				// Chests/card prizes
				List<Product> products = new List<Product>();
				for (int i = 0; i < chestList.Count; i++)
				{
					// Product ids take the form "<chest name>_<league number>", so name "x" in
					// league 3 looks up "x_3". Names with no product for this league are skipped.
					Product product = ProductsManager.Instance.GetProductById(chestList[i] + "_" + leagueInfo.Number);
					if (product != null)
					{
						products.Add(product);
					}
				}

				IStoreProductViewsProvider storeProductViews = ServiceLocator.Get<IStoreProductViewsProvider>();

				for (int i = 0; i < products.Count; i++)
				{
					ChestInfoButtonController.Config chest = new ChestInfoButtonController.Config();
					chest.League = leagueInfo.Number;

					ChestData chestData = ChestData.GetChestDataForProduct(products[i]);
					if (chestData != null)
					{
						chest.Contents = chestData;
					}

					StoreProductView view = null;

					if (storeProductViews != null)
					{
						// A view registered for the product is preferred; otherwise one is built
						// from the product itself so the chest still gets an image.
						view = storeProductViews.GetViewForStoreProduct(products[i].ID);
					}

					if (view == null)
					{
						view = new StoreProductView(products[i]);
					}

					if (view != null)
					{
						chest.Image = view.Image;
					}

					chests.Add(chest);
				}
			}

			if(_ChestsGroup != null)
			{
				for(int i = 0; i < chests.Count; i++)
				{
					// Each widget is a fresh ArenaChestWidget instance, parented with
					// worldPositionStays false so it follows the group's layout.
					ChestInfoButtonController chest = UIPrefabsManager.Load<ChestInfoButtonController>("Hail/2.0_MainHub/ArenaChestWidget", false, false, false);
					chest.Init(chests[i]);
					chest.transform.SetParent(_ChestsGroup, false);
				}
			}

			//Requests
			if(leagueInfo.GuildRequestAmounts != null)
			{
				for (int i = 0; i < _RequestQuantities.Length; i++)
				{
					// Only as many rarity slots as the data provides are filled, and extra slots
					// are left as they are. Index i is cast to RarityTypes, so slot order must
					// match that enum.
					if(i >= leagueInfo.GuildRequestAmounts.Count)
					{
						break;
					}

					if (_RequestQuantities[i] != null)
					{
						_RequestQuantities[i].Init((GameplayCommon.RarityTypes)i, leagueInfo.GuildRequestAmounts[i]);
					}
				}
			}

			//Donations
			if (leagueInfo.GuildDonateAmounts != null)
			{
				for (int i = 0; i < _DonateQuantities.Length; i++)
				{
					if (i >= leagueInfo.GuildDonateAmounts.Count)
					{
						break;
					}

					if (_DonateQuantities[i] != null)
					{
						_DonateQuantities[i].Init((GameplayCommon.RarityTypes)i, leagueInfo.GuildDonateAmounts[i]);
					}
				}
			}

			//Currency reward
			if(_CurrencyRewardText != null)
			{
				// The amount is prefixed with a TextMeshPro sprite tag that shows sprite index 0
				// of the "currency" sprite asset.
				_CurrencyRewardText.text = string.Format("<sprite=\"currency\" index={0}>", 0) + leagueInfo.WinCurrencyReward;
			}

			//Currency limit
			if (_CurrencyRewardLimit != null)
			{
				// The daily limit is read as a string constant and inserted unchanged into the
				// localized format.
				_CurrencyRewardLimit.text = string.Format(LocalizationProvider.Localize("ID_2_3_2_WIN_REWARD_LIMIT_FORMAT"), GamedataProvider.Gamedata.Constants.GetStringConstant("max_coin_reward_per_day"));
			}

			if(_TierRewardGroup != null)
			{
				if(tierData != null)
				{
					SetTierReward(tierData);
				}
				else
				{
					_TierRewardGroup.gameObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Resolves the tier's Reward product into a chest config with League 0, contents, image
		/// and name. The widget is shown only when the product exists and hidden otherwise. The
		/// caller has already checked _TierRewardGroup for null.
		/// </summary>
		private void SetTierReward(SeasonTiersData tierData)
		{
			IStoreProductViewsProvider storeProductViews = ServiceLocator.Get<IStoreProductViewsProvider>();

			Product product = ProductsManager.Instance.GetProductById(tierData.Reward);
			ChestInfoButtonController.Config chest = null;
			if (product != null)
			{
				chest = new ChestInfoButtonController.Config();
				chest.League = 0;

				ChestData chestData = ChestData.GetChestDataForProduct(product);
				if (chestData != null)
				{
					chest.Contents = chestData;
				}

				StoreProductView view = null;

				if (storeProductViews != null)
				{
					view = storeProductViews.GetViewForStoreProduct(product.ID);
				}

				if (view == null)
				{
					view = new StoreProductView(product.ID);
				}

				if (view != null)
				{
					chest.Image = view.Image;
					chest.NameLoc = view.NameLoc;
				}
			}

			if (chest != null)
			{
				_TierRewardGroup.gameObject.SetActive(true);
				_TierRewardGroup.Init(chest);
			}
			else
			{
				_TierRewardGroup.gameObject.SetActive(false);
			}
		}

		public override void Close()
		{
			// The tooltip is closed before the window so it does not stay on screen after the
			// popup.
			ChestInfoTooltipController.CloseCurrentTooltip();
			base.Close();
		}
	}
}
