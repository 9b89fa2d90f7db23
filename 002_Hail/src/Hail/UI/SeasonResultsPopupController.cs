/*
 * Season-end reward popup for one gift. Init stores the gift and a completion callback, records a
 * MAIL notification, and shows the tier or league, the rank, the final and highest trophies, and
 * the reward icon. ClaimGift plays an effect, disables the button and asks the gift service to
 * claim. On success it broadcasts ON_SEASON_RESET, opens a treasure reveal when there are drops,
 * and closes itself. On error the button is enabled again.
 */
using System;
using System.Collections.Generic;
using DeviceAnalytics;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.Services;
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;
using UI;

namespace Hail.UI
{
	public class SeasonResultsPopupController : WindowController
	{
		[SerializeField] private TextMeshProUGUI _TierText;
		[SerializeField] private TextMeshProUGUI _RankingText;
		[SerializeField] private TextMeshProUGUI _FinalTrophiesText;
		[SerializeField] private TextMeshProUGUI _HighestTrophiesText;
		[SerializeField] private Image _RankIcon;
		[SerializeField] private Image _RewardIcon;
		[SerializeField] private ButtonBaseController _ClaimButton;
		[SerializeField] private UIFXController _ClaimParticle;

		private Gift _gift;
		private Action _onComplete;

		/// <summary>
		/// Reads _gift.Payload without a null check, so the gift must carry a payload.
		/// </summary>
		public void Init(Gift gift, Action onComplete)
		{
			_gift = gift;
			_onComplete = onComplete;

			if (_ClaimButton != null) {
				_ClaimButton.SetState(ButtonState.ACTIVE);
			}

			NotificationsManager.Instance.StoreNewNotification(NotificationType.MAIL, _gift.UID, false);

			SetView(_gift.Payload.SeasonTrophies, _gift.Payload.UserRank, _gift.Payload.HighestTrophies);
			SetReward();
		}

		/// <summary>
		/// Tier data comes first. When no tier matches the trophy count, the league's name and icon
		/// are used instead. The tier icon is the atlas sprite "icon_" + Id + "_small", and the
		/// league icon is loaded by league Id.
		/// </summary>
		public void SetView(int trophies, int rank, int highestTrophies)
		{
			PvpLeagueData league = GamedataProvider.Gamedata.PvpLeaguesData.GetLeagueByTrophies(trophies);

			SeasonTiersData tierData = GamedataProvider.Gamedata.SeasonTiersData.GetTierByTrophies(trophies);

			TMProExtension.Text(_RankingText, rank.ToString());
			TMProExtension.Text(_FinalTrophiesText, "<sprite=\"currency\" index=5>" + trophies);
			TMProExtension.Text(_HighestTrophiesText, "<sprite=\"currency\" index=5>" + highestTrophies);

			if (tierData != null)
			{
				TMProExtension.Text(_TierText, LocalizationProvider.Localize(tierData.LocId));
				if (_RankIcon != null) {
					_RankIcon.sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_" + tierData.Id + "_small");
				}
			} else {
				TMProExtension.Text(_TierText, LocalizationProvider.Localize(league.LocId));
				if (_RankIcon != null) {
					_RankIcon.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/Leagues/" + league.Id);
				}
			}
		}

		/// <summary>
		/// Uses the provider's view for the product, or otherwise builds a view directly from the
		/// product; its Image names the reward sprite.
		/// </summary>
		public void SetReward()
		{
			if (_RewardIcon != null) {
				Product product = ProductsManager.Instance.GetProductById(_gift.ProductId);
				if (product != null) {
					StoreProductView productView = ServiceLocator.Get<IStoreProductViewsProvider>().GetViewForStoreProduct(product.ID);
					if (productView == null) {
						productView = new StoreProductView(product);
					}
					if (productView != null) {
						_RewardIcon.sprite = HailSpriteManager.Instance.GetSprite(productView.Image);
					}
				}
			}
		}

		public void ClaimGift()
		{
			if (_ClaimParticle != null) {
				AudioManager.Instance.PlayFromAudioBank("ui_fx_progress_bar_end");
				_ClaimParticle.PlayEC();
			}

			if (_ClaimButton != null) {
				// The button is disabled before the request so a second tap cannot claim twice.
				// After an error it is enabled again so the claim can be retried.
				_ClaimButton.SetState(ButtonState.DISABLED);
			}

			ClaimMessage(_gift, _onComplete);
		}

		/// <summary>
		/// Records the current card ids before the request. The loading view is hidden first thing
		/// in the callback, so it closes on both success and error.
		/// </summary>
		private void ClaimMessage(Gift gift, Action onClaimed) {
			CardManager.Instance.StorePreviousCardIds();
			WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false);

			ClientManager.Instance.GiftService.ClaimGift(gift, (err, res) =>
			{
				WindowsManager.HideLoading(LoadingViewType.SERVER);
				if (err != null) {
					if (_ClaimButton != null) {
						_ClaimButton.SetState(ButtonState.ACTIVE);
					}
					return;
				}

				GameEventsManager.Instance.BroadcastMessage("ON_SEASON_RESET");

				// The reveal's OnComplete is the only place onClaimed is passed on; without drops
				// the popup closes without calling it.
				if (res.drops != null && res.drops.Count > 0) {
					List<TreasureRevealController.TreasureConfig> treasures = new List<TreasureRevealController.TreasureConfig>();
					for (int i = 0; i < res.drops.Count; i++) {
						TreasureRevealController.TreasureConfig config = new TreasureRevealController.TreasureConfig(res.drops[i]);
						treasures.Add(config);
					}

					TreasureRevealController.TreasureRevealConfig revealConfig = new TreasureRevealController.TreasureRevealConfig();
					revealConfig.Treasures = treasures;
					revealConfig.SortTreasures = true;
					revealConfig.ChestId = gift.ProductId;
					revealConfig.OnComplete = onClaimed;
					// Hides the UI loading view before the reveal window opens.
					WindowsManager.HideLoading(LoadingViewType.UI);
					TreasureRevealController controller = WindowsManager.Open<TreasureRevealController>("Hail/2.0_MainHub/2.2.2_ChestOpening", UILayer.POPUP, false);
					controller.Init(revealConfig);
				}
				// Runs after every successful claim, whether or not a reveal was opened.
				Close();
			});
		}
	}
}
