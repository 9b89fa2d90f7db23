/*
 * Hosts the global HUD. Init loads the bottom and top bars as children, gives the top bar its
 * store shortcut and opens the main hub, which later calls rely on. While enabled, it passes
 * ON_SEND_GLOBAL_NOTIFICATION payloads to GlobalNotifierManager. Level-up configs are queued with
 * no duplicate levels and are shown by a coroutine that waits while any popup is open.
 */
using System.Linq;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Events;
using UnityEngine;

namespace Hail.UI
{
	using System.Collections;
	using System.Collections.Generic;

	public class GlobalHudController : WindowController
	{
		public GlobalBottomBarController BottomBar { get; private set; }
		public GlobalTopBarController TopBar { get; private set; }

		private MainHubController _mainHubController;
		private HailMenuMode.Config _config;

		private Vector3 _originPos = Vector3.zero;
		private Vector3 _topBarOrigin = Vector3.zero;
		private bool _yieldLevelUpRoutineRunning = false;
		private List<PlayerLevelUpController.Config> _levelUpConfigs = new List<PlayerLevelUpController.Config>();

		private void OnEnable()
		{
			GameEventsManager.Instance.RegisterListener("ON_SEND_GLOBAL_NOTIFICATION", ShowGlobalNotification);
		}

		private void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener("ON_SEND_GLOBAL_NOTIFICATION", ShowGlobalNotification);
		}

		/// <summary>
		/// Forwards a notification from the global commands to the global notification manager.
		/// </summary>
		/// <param name="obj">The notification object created by the NotificationCommand and passed
		/// through the game events manager.</param>
		private void ShowGlobalNotification(object obj)
		{
			if (obj == null)
			{
				return;
			}

			var notificaton = (NotificationInfo) obj;
			if (notificaton != null)
			{
				GlobalNotifierManager.AddNotification(notificaton);
			}
		}

		public void Init(HailMenuMode.Config config)
		{
			_config = config;

			BottomBar = UIPrefabsManager.Load<GlobalBottomBarController>("Hail/0.0_Global/GlobalBottomBar");
			BottomBar.transform.SetParent(transform, false);

			TopBar = UIPrefabsManager.Load<GlobalTopBarController>("Hail/0.0_Global/GlobalTopBar");
			TopBar.Init(GoToStoreSection);
			TopBar.transform.SetParent(transform, false);

			SetupMainHub();
		}

		public void Toggle(bool on)
		{
			if (on)
			{
				// Vector3.zero means no position has been saved yet; the origin is captured on the
				// first hide only and reused afterwards.
				if (_originPos != Vector3.zero)
				{
					transform.position = _originPos;
				}
			}
			else
			{
				if (_originPos == Vector3.zero)
				{
					_originPos = transform.position;
				}
				transform.position = new Vector3(0, 1000, 0);
			}
		}

		public void ToggleTopBar(bool on)
		{
			if (on)
			{
				TopBar.CanvasGroup.blocksRaycasts = true;
				TopBar.CanvasGroup.interactable = true;
				LeanTween.alphaCanvas(TopBar.CanvasGroup, 1f, .3f);
			}
			else
			{
				// Hiding is skipped while the current hub screen wants the bar or the bar is
				// forced visible; showing has no such check.
				if (_mainHubController.ShouldShowBarForCurrentScreen() || TopBar.forceVisible)
				{
					return;
				}

				// Input is cut off at once while the alpha fades to zero over 0.3 seconds, so the
				// fading bar cannot be tapped.
				TopBar.CanvasGroup.blocksRaycasts = false;
				TopBar.CanvasGroup.interactable = false;
				LeanTween.alphaCanvas(TopBar.CanvasGroup, 0f, .3f);
			}
		}

		private void SetupMainHub()
		{
			_mainHubController = WindowsManager.Open<MainHubController>("Hail/2.0_MainHub/MainHub", UILayer.SCREEN, false);
			_mainHubController.Init(_config);
		}

		public void GoToStoreSection(StoreController.Section section)
		{
			// Switches to the Rewards tab before asking for its store controller; if none is
			// returned, only the tab changes. Needs Init to have opened the main hub.
			_mainHubController.GoToTab(MainHubController.HubScreens.Rewards);
			var storeTabController = _mainHubController.GetHubTabController<StoreTabController>(MainHubController.HubScreens.Rewards);
			if(storeTabController != null)
			{
				storeTabController.GoToSection(section);
			}
		}

		public void AddLevelUpConfig(PlayerLevelUpController.Config config)
		{
			if (config != null)
			{
				bool canAdd = true;
				// A config whose NewLevel is already queued is dropped, so two level-5 configs in
				// a row give one popup; levels already shown are not checked.
				for (int i = 0; i < _levelUpConfigs.Count; ++i)
				{
					if(_levelUpConfigs[i].NewLevel == config.NewLevel)
					{
						canAdd = false;
					}
				}

				if (canAdd)
				{
					_levelUpConfigs.Add(config);
					// The flag keeps a single coroutine draining the queue, and its loop picks up
					// configs added in the meantime.
					if (!_yieldLevelUpRoutineRunning)
					{
						StartCoroutine(ShowPlayerLevelUpRoutine());
					}
				}
			}
		}

		private IEnumerator ShowPlayerLevelUpRoutine()
		{
			_yieldLevelUpRoutineRunning = true;

			while (_levelUpConfigs.Count > 0)
			{
				// Waits frame by frame until no popup is open, so each level-up popup, itself on
				// the POPUP layer, holds back the next one.
				while (WindowsManager.GetWindowCountForLayer(UILayer.POPUP) > 0)
				{
					yield return null;
				}

				ShowPlayerLevelUp(_levelUpConfigs[0]);
				_levelUpConfigs.RemoveAt(0);
				yield return null;
			}

			_yieldLevelUpRoutineRunning = false;
		}

		private void ShowPlayerLevelUp(PlayerLevelUpController.Config config)
		{
			var lvLUpController = WindowsManager.Open<PlayerLevelUpController>("Hail/3.0_DeckManagement/3.2_PlayerLevelUp", UILayer.POPUP, false);
			// The callback plays drop effects at the given position for the drops of level
			// NewLevel; nothing plays if that level has no data or no drops.
			lvLUpController.Init(config, pos =>
			{
				var levelData = GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(config.NewLevel);
				if (levelData != null)
				{
					var drops = levelData.GetLevelDrops();
					if (drops != null && drops.Count > 0)
					{
						DropFx.ShowFXForDrops(DropFx.CreateFxConfigsForDrops(drops.Cast<IConsumable>().ToList()), pos, null);
					}
				}
			});
		}
	}
}
