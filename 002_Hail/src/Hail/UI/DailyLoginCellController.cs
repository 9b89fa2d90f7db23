/*
 * Shows one day's slot in the daily login list and claims its reward. Init builds the slot from a
 * Config, and the animation state it stores decides what a tap does. A tap on a ready slot runs
 * ClaimReward. ClaimReward locks the shared top bar, asks the server for login rewards, and then
 * either opens the chest reveal window or flies the drop into the top bar. Both routes end in
 * OnRevealComplete, which plays the claimed animation and reports back through the Config
 * callback.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Presenter;
using BELNEZA.Client.Service;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UI;

namespace Hail.UI
{
	public class DailyLoginCellController : UIMonoBehaviour
	{
		/// <summary>
		/// Filled in by the owner before Init. AnimState should hold one of the three ANIM_
		/// constants, because any other value makes a tap do nothing.
		/// </summary>
		public class Config {
			public string AnimState;
			public int Day;
			public ProductDrop Drop;
			public bool IsChest;
			// Daily Login requires top bar updates to be locked to prevent party/money getting added before the reward flies in
			public PopupTopBarContainer DailyLoginTopBar;
			public Action<Config> OnRevealComplete;
		}

		//Animations
		public const string ANIM_IDLE = "DailySlotUpcoming";
		public const string ANIM_READY = "DailySlotOpen";
		public const string ANIM_CLAIMED = "DailySlotReceived";

		[SerializeField] private Animation _CellAnim;

		[SerializeField] private TMPro.TextMeshProUGUI _DayText;
		[SerializeField] private Transform _DropContainer;

		[SerializeField] private Transform _FxOrigin;
		[SerializeField] private UIFXController _EndFx;
		
		private Config _config;

		public void Init(Config config)
		{
			if (config == null)
			{
				return;
			}
			_config = config;
			
			_DayText.Text(string.Format(LocalizationProvider.Localize("ID_DAY_NUMBER"), _config.Day));

			if (_DropContainer != null && _config.Drop != null )
			{
				// Clears cells left by an earlier Init, so initialising the slot again does not
				// stack items.
				for( int i = _DropContainer.childCount - 1; i >= 0; i-- )
				{
					Destroy(_DropContainer.GetChild(i).gameObject);
				}

				string storeItemLayout = _config.Drop.GetLayout();
				string prefabPath = "Hail/4.0_Store/ItemLayouts/pf_store_item_" + storeItemLayout;
				StoreItemCell storeItemCell = UIPrefabsManager.Load<StoreItemCell>(prefabPath);
				storeItemCell.transform.SetParent(_DropContainer, false);
				storeItemCell.Init(_config.Drop, null);

				RectTransform rt = storeItemCell.GetComponent<RectTransform> ();
				if (rt != null) {
					// Stretches the cell to fill the container exactly: full anchors, with zero
					// size delta and zero offset.
					rt.anchorMin = Vector2.zero;
					rt.anchorMax = Vector2.one;
					rt.sizeDelta = Vector2.zero;
					rt.anchoredPosition = Vector2.zero;
				}
			}

			if ( _CellAnim != null )
			{
				_CellAnim.Stop();
				if (_config.AnimState == ANIM_CLAIMED)
				{
					// A claimed slot jumps to the last frame of the claimed clip instead of
					// replaying it, so the slot opens already showing as received.
					_CellAnim.SampleAtTime(ANIM_CLAIMED, _CellAnim.GetClip(ANIM_CLAIMED).length);
				}
				else
				{
					_CellAnim.Play(_config.AnimState);
				}
			}
		}
		
		public void OnClickCell()
		{
			if (_config == null)
			{
				return;
			}

			// Only a ready slot can claim. Idle and claimed slots just show a callout saying why.
			if (_config.AnimState == ANIM_IDLE)
			{
				GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_LOGIN_TO_CLAIM"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE));
			}
			else if (_config.AnimState == ANIM_CLAIMED)
			{
				GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_ALREADY_CLAIMED"), GlobalCalloutsController.GetPresetPosition(GlobalCalloutsController.PresetPosition.MIDDLE));
			}
			else if (_config.AnimState == ANIM_READY)
			{
				ClaimReward();
			}
		}

		private void ClaimReward()
		{
			WindowsManager.ShowLoading(LoadingViewType.SERVER);
			// The top bar stays locked during the request. Each exit of the callback unlocks it:
			// the error, empty and chest paths with true as the second argument, the plain drop
			// path with false.
			_config.DailyLoginTopBar.LockUpdates(true, false);
			
			ClientManager.Instance.UserService.CheckLoginRewards(
				(err, response) => {
					WindowsManager.HideLoading(LoadingViewType.SERVER);
					// Runs whether or not the request succeeded, so the notifications are
					// refreshed in every case.
					DailyLoginController.UpdateDailyLoginNotifications();

					if (err != null) {
						_config.DailyLoginTopBar.LockUpdates(false, true);
						return;
					}


					if (response == null || response.Drops == null || response.Drops.Count <= 0) {
						_config.DailyLoginTopBar.LockUpdates(false, true);
						return;
					}
					// Show reward

					if (_config.IsChest) {
						_config.DailyLoginTopBar.LockUpdates(false, true);

						List<TreasureRevealController.TreasureConfig> treasures = new List<TreasureRevealController.TreasureConfig>();
						for(int i = 0; i < response.Drops.Count; i++) {
							TreasureRevealController.TreasureConfig config = new TreasureRevealController.TreasureConfig(response.Drops[i]);
							treasures.Add(config);
						}

						TreasureRevealController.TreasureRevealConfig revealConfig = new TreasureRevealController.TreasureRevealConfig();
						revealConfig.Treasures = treasures;
						revealConfig.SortTreasures = true;
						revealConfig.ChestId = _config.Drop.GetID();
						revealConfig.OnComplete = OnRevealComplete;
						
						TreasureRevealController treasureRevealController = WindowsManager.Open<TreasureRevealController>("Hail/2.0_MainHub/2.2.2_ChestOpening");
						treasureRevealController.Init (revealConfig);
					}
					else {
						_config.DailyLoginTopBar.LockUpdates(false, false);
						// The invisible loading view stays up until the callout and drop effects
						// finish, when the callback hides it.
						WindowsManager.ShowLoading(LoadingViewType.INVISIBLE, true, true);
						OnRevealComplete();

						List<IConsumable> gifts = new List<IConsumable>();
						// The fly-in shows the cell's configured Drop, not the drop list from the
						// response.
						gifts.Add(_config.Drop);
						ShowClaimedDrops(gifts, () => {
							WindowsManager.HideLoading(LoadingViewType.INVISIBLE);
						});
					}
				});
		}

		private void OnRevealComplete() {
			if (_CellAnim != null) {
				_CellAnim.Play(ANIM_CLAIMED);
			}

			if (_config.OnRevealComplete != null) {
				_config.OnRevealComplete(_config);
			}

			if (_EndFx != null) {
				_EndFx.PlayEC();
			}

			if (AudioManager.Instance != null) {
				AudioManager.Instance.PlayFromAudioBank("ui_purchase");
			}
		}

		/// <summary>
		/// Shows the claimed callout at the effect origin, or at the cell if no origin is set, then
		/// flies the drops in and calls callback. With null or empty gifts nothing happens and
		/// callback is not called.
		/// </summary>
		public void ShowClaimedDrops(List<IConsumable> gifts, Action callback) {
			var pos = _FxOrigin == null ? transform.position : _FxOrigin.position;

			if (gifts != null && gifts.Count > 0) {
				// BLOCKING CALLOUT COMBO
				GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_10_MAIL_CLAIMED"), pos, "Hail/0.0_Global/HudTextCallout", () => {
						DropFx.ShowFXForDrops(_config.DailyLoginTopBar, DropFx.CreateFxConfigsForDrops(gifts), pos, callback);
				});
			}
		}
	}
}
