/*
 * Drives the main hub screen shown before a battle. Init sets up the chest group, league display,
 * FTE progress bar, league-up detection and the soft currency dropped in the last battle,
 * comparing the current user stats with the previously stored ones. PlayBattleRewards then plays
 * those changes in order: chest, FTE progress, quest progress, soft-currency fly-in and league-up
 * popup. The first part runs behind an invisible loading block. Button handlers open popups.
 * OnClickFight opens the opponent search, and _searchingForMatch blocks repeat taps until
 * OnCancel. A per-user PlayerPrefs timestamp decides whether a full-chest-slots warning is due
 * today.
 */
using System;
using System.Collections;
using Hail.UI.Common;
using UI;
using static BELNEZA.Client.Consumables;
using BELNEZA.Client.Gamedata;
using BELNEZA.Events;
using BELNEZA.FTE;
using BELNEZA.UI;
using BELNEZA.Events.Tutorials;
using BELNEZA.Keystone;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.Utilities;
using UnityEngine;
using System.Collections.Generic;
using BELNEZA.Client;
using UnityEngine.EventSystems;
using Random = System.Random;

namespace Hail.UI
{
	public class PreBattleScreenController : UIMonoBehaviour
	{
		#region Inspector
		[SerializeField] private ChestGroupController _ChestGroup;

		[SerializeField] private QuestGroupController _QuestGroup;

		[SerializeField] private LeagueGroupController _CurrentLeagueGroup;

		[SerializeField] private Animation _HubAnim;

		[SerializeField]
		private List<GameObject>		_DisableOnFight;

		[SerializeField]
		private Transform				_DropSpawnLocation;

		[Header("FTE")]
		[SerializeField]
		private List<GameObject>		_DisableForFte;
		[SerializeField]
		private List<GameObject>		_EnableForFte;

		[SerializeField]
		private ProgressBarController	_FteBattleProgressBar;
		[SerializeField]
		private Animation _FteProgressIcon;
		#endregion

		#region Properties

		/// <summary>
		/// Fetched from the service locator on each access.
		/// </summary>
		protected BELNEZA.Client.Model.UserStat UserStats
		{
			get { return ServiceLocator.Get<IUserStatProvider>().UserStat; }
		}

		#endregion
		
		#region Unity

		private void OnEnable()
		{
			// Registered on enable and removed on disable, so a season reset refreshes the league
			// display only while this component is enabled.
			GameEventsManager.Instance.RegisterListener("ON_SEASON_RESET", UpdateLeague);
		}

		private void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener("ON_SEASON_RESET", UpdateLeague);
		}

		#endregion

		#region Variables
		private HailMenuMode.Config			_config;

		private Action<HailMatchFoundResponse> _onClickFight;

		private const string HUB_IN = "HUBIn";
		private const string HUB_OUT = "HUBOut";

		private int	_currentLeague;
		/// <summary>
		/// Set in Init when the league or tier differs from the previous stats, and cleared by the
		/// rewards routine when it starts the league-up flow.
		/// </summary>
		private bool _leagueUp;
		private int _previousLeague;
		private string _previousTier;
		private int _previousHighestLeague;

		private Action _onFadeIn;

		/// <summary>
		/// Soft currency won in the last battle, kept off the top bar until its fly-in animation
		/// ends.
		/// </summary>
		private int _scGained;

		private const string SLOTS_FULL_WARNING_KEY = "_SLOTS_FULL_WARNING";

		private bool	_searchingForMatch;

		#endregion

		#region Rewards

		/// <summary>
		/// A single one-second wait, reused by every pause in the rewards routine.
		/// </summary>
		private WaitForSeconds	_rewardWait = new WaitForSeconds(1);

		/// <summary>
		/// A step pauses only if it animates. wait is set before an asynchronous step and cleared
		/// in that step's callback, and the while loops after it check once per frame until then.
		/// </summary>
		private IEnumerator BattleRewardsRoutine(Action onComplete = null)
		{
			bool wait = false;

			// initial loading block
			WindowsManager.ShowLoading(LoadingViewType.INVISIBLE);

			// chest slot
			if (_ChestGroup != null && _ChestGroup.PlayChestReceivedAnimation() == true)
			{
			}

			// arena icon intro anim
			if (_onFadeIn != null)
			{
				// _onFadeIn exists only when Init found new FTE wins. It flies a star to the
				// progress icon and animates the bar.
				_onFadeIn();
				yield return _rewardWait;
			}

			// quest
			if (_QuestGroup != null && _QuestGroup.AnimateNewQuestProgress() == true)
			{
				yield return _rewardWait;
			}

			// drops
			if (_scGained > 0)
			{
				wait = true;
				// find the location the drop is spawing from
				Vector3 dropPos = transform.position;
				if (_DropSpawnLocation != null)
				{
					dropPos = _DropSpawnLocation.position;
				}

				// spawn the drop callout
				GlobalCalloutsController.ShowCallout(string.Format("+ {0}", _scGained), global::UI.UIColorsHelper.GetCurrencyColor(Types.SoftCurrency, Color.white), dropPos, "Hail/0.0_Global/HudTextCallout", null);

				// When the fly effect reaches the top bar, the bar animates to its real value and
				// the pending amount is cleared.
				GlobalTopBarController.PlayFlyFX(dropPos, GlobalTopBarController.FXStatType.SoftCurrency, () =>
				{
					GlobalTopBarController.AnimateBarValues(null);
					_scGained = 0;
					wait = false;
				});
			}
			// Keeps the loading block up until the fly-in callback clears wait.
			while (wait) { yield return null; }

			// loading block removal
			WindowsManager.HideLoading(LoadingViewType.INVISIBLE);

			// league up
			if (_leagueUp)
			{
				// Cleared first, so a later run of the routine does not repeat the flow.
				_leagueUp = false;
				wait = true;
				StartLeagueUpFlow(_previousLeague, _currentLeague, () =>
				{
					wait = false;
				});

				// Reaching a league above the previous highest stores the new-towers and
				// new-abilities notifications.
				if (_currentLeague > _previousHighestLeague)
				{
					NotificationsManager.Instance.StoreNewNotification(NotificationType.NEW_TOWERS,"NewTowers");
					NotificationsManager.Instance.StoreNewNotification(NotificationType.NEW_ABILITIES,"NewAbilities");
				}
			}
			while (wait)
			{
				yield return null;
			}

			if (onComplete != null)
			{
				onComplete();
			}
		}

		public void PlayBattleRewards(Action onComplete = null)
		{
			// Init has already copied the previous values into fields, so storing the snapshot
			// while the routine is still running does not change what it shows.
			StartCoroutine(BattleRewardsRoutine(onComplete));
			//We only want to store the new user stat once we have had a chance to show everything
			ServiceLocator.Get<IUserStatProvider>().StoreCurrentUserStat();
		}

		public void UpdateQuest()
		{
			if (_QuestGroup != null)
			{
				_QuestGroup.UpdateNewQuestProgress();
			}
		}

		#endregion

		#region Setup

		public void Init(HailMenuMode.Config config, Action<HailMatchFoundResponse> onClickFight)
		{
			_config = config;
			_onClickFight = onClickFight;

			_ChestGroup.Init(_config);

			UpdateLeague();

			// setup the ftes
			bool inFTE = FtueManager.InFteBattles();
			// One flag switches the two FTE lists in opposite directions.
			for (int i = 0; i < _EnableForFte.Count; ++i)
			{
				_EnableForFte[i].SetActive(inFTE);
			}
			for (int i = 0; i < _DisableForFte.Count; ++i)
			{
				_DisableForFte[i].SetActive(!inFTE);
			}

			// trigger the FTE arena progress update
			BELNEZA.Client.Model.UserStat previousStat = ServiceLocator.Get<IUserStatProvider>().PreviousUserStat;
			if (inFTE == true)
			{
				
				int totalWins = (int)this.UserStats.TotalWins;
				// The bar fraction is wins divided by the number of FTE battles, e.g. 2 wins of 5
				// gives 0.4.
				int winsNeeded = BELNEZA.Client.GamedataManager.Instance.Gamedata.FTEBattles.Items.Count;

				int prevTotalWins = 0;
				if (previousStat != null)
				{
					prevTotalWins = (int)previousStat.TotalWins;
				}
				
				// With new wins, the bar is set to the old value now and animated to the new one
				// when the rewards routine calls _onFadeIn. Otherwise it shows the current value
				// and nothing is queued.
				if (totalWins > prevTotalWins)
				{
					_onFadeIn = () =>
					{
						FlyingIconSpawnerController fs = UIPrefabsManager.Load<FlyingIconSpawnerController>("Hail/0.0_Global/FlyingObjectSpawner");
						WindowsManager.AddToCanvas(fs.gameObject, UILayer.SCREEN);
						float sizeMod = 1f;
						fs.SpawnObjects(1, fs.transform.position, _FteProgressIcon.transform.position, "Hail/CommonIcons/PVP/pf_icon_pvp_star_chest", () =>
						{
							AudioManager.Instance.PlayFromAudioBank("ui_star_fly");
							_FteProgressIcon.Play();
							
							_FteBattleProgressBar.Animate((float)totalWins / (float)winsNeeded, () =>
							{
								_FteBattleProgressBar.Text = string.Format(LocalizationProvider.Localize("ID_PROGRESS_WINS"), totalWins, winsNeeded);
							});
						}, () => WindowsManager.RemoveFromCanvas(fs.gameObject), sizeMod, 0f, "_quest");
					};
					_FteBattleProgressBar.Set((float)prevTotalWins / (float)winsNeeded, string.Format(LocalizationProvider.Localize("ID_PROGRESS_WINS"), prevTotalWins, winsNeeded));
				}
				else
				{
					_onFadeIn = null;
					_FteBattleProgressBar.Set((float)totalWins / (float)winsNeeded, string.Format(LocalizationProvider.Localize("ID_PROGRESS_WINS"), totalWins, winsNeeded));
				}
				
			}

			// check if we should trigger the league up flow
			if (previousStat != null)
			{
				string previousTier = string.Empty;
				// Tiers come from trophy counts. A missing tier becomes an empty ID, so two
				// missing tiers count as the same tier.
				SeasonTiersData previousPlayerTierData = GamedataProvider.Gamedata.SeasonTiersData.GetTierByTrophies((int)previousStat.Trophies);
				if (previousPlayerTierData != null)
				{
					previousTier = previousPlayerTierData.Id;
				}

				string currentTier = string.Empty;
				SeasonTiersData playerTierData = GamedataProvider.Gamedata.SeasonTiersData.GetTierByTrophies((int)this.UserStats.Trophies);
				if (playerTierData != null)
				{
					currentTier = playerTierData.Id;
				}
				
				// Any change of league or tier, up or down, starts the flow. The previous league,
				// highest league and tier are kept for the popup.
				if (_currentLeague != previousStat.League || !currentTier.Equals(previousTier))
				{
					_leagueUp = true;
					_previousLeague = (int)previousStat.League;
					_previousHighestLeague = (int)previousStat.HighestLeague;
					_previousTier = previousTier;
				}
			}

			// init drops
			if (_config != null && _config.BattleDrops != null && _config.BattleDrops.Count > 0)
			{
				int soft = 0;
				

				// Only soft-currency drops are summed, e.g. drops of 30 and 20 give 50.
				for (int i = 0; i < _config.BattleDrops.Count; ++i)
				{
					if (_config.BattleDrops[i].ConsumableType() == Types.SoftCurrency)
					{
						soft += _config.BattleDrops[i].GetQuantity();
					}
				}

				// update the global top bars so that the spawned drops will fly towards them
				GlobalTopBarController.UpdateSoftCurrency(false, -soft);
				// The top bar has just been lowered by the total so it can count back up when the
				// drop arrives. With 50, it drops by 50 and the callout later reads "+ 50".
				_scGained = soft;

				// Cleared so that calling Init again does not count the drops a second time.
				_config.BattleDrops = null;
				_config.MatchResponse = null;
			}
		}

		#endregion

		#region UI Callbacks

		/// <summary>
		/// Plays HUB_OUT behind a loading block, then opens the arena list with the previous and
		/// new league and tier. It plays HUB_IN and calls onComplete when the popup invokes its
		/// callback.
		/// </summary>
		private void StartLeagueUpFlow(int previousLevel, int nextLevel, Action onComplete)
		{
			WindowsManager.ShowLoading(LoadingViewType.INVISIBLE);
			ArenaListPopupController.Preload();
			StartCoroutine(_HubAnim.PlayWithCallback(HUB_OUT, () =>
			{
				WindowsManager.HideLoading(LoadingViewType.INVISIBLE);
				ArenaListPopupController popup = WindowsManager.Open<ArenaListPopupController>("Hail/2.0_MainHub/2.3.1_SearchArenaList", UILayer.POPUP, false);
				popup.Init(previousLevel, nextLevel, _previousTier, GamedataProvider.Gamedata.SeasonTiersData.GetPlayerTierId(), _currentLeague > _previousHighestLeague, () =>
				{
					if (_HubAnim != null)
					{
						_HubAnim.Play(HUB_IN);
					}
					if (onComplete != null)
					{
						onComplete();
					}
				});
			}));
		}

		public void UpdateLeague()
		{
			// Caches the league number for the comparison in Init and for the arena popup.
			_currentLeague = (int)this.UserStats.League;

			PvpLeagueData league = GamedataProvider.Gamedata.PvpLeaguesData.GetPlayerLeague();
			SeasonTiersData tier = GamedataProvider.Gamedata.SeasonTiersData.GetPlayerTier();
			if (_CurrentLeagueGroup != null && league != null)
			{
				_CurrentLeagueGroup.Init(league, tier, OnClickArenaIcon);
			}
		}

		public void OnClickArenaIcon()
		{
			// The preload is requested before the hub-out animation starts.
			ArenaListPopupController.Preload();
			if (_HubAnim != null)
			{
				WindowsManager.ShowLoading(LoadingViewType.INVISIBLE);
				StartCoroutine(_HubAnim.PlayWithCallback(HUB_OUT, () =>
				{
					WindowsManager.HideLoading(LoadingViewType.INVISIBLE);
					ArenaListPopupController popup = WindowsManager.Open<ArenaListPopupController>("Hail/2.0_MainHub/2.3.1_SearchArenaList", UILayer.POPUP, false);
					popup.Init(_currentLeague, GamedataProvider.Gamedata.SeasonTiersData.GetPlayerTierId(), () =>
					{
						if (_HubAnim != null)
						{
							_HubAnim.Play(HUB_IN);
						}
					});
				}));
			}
			else
			{
				// Without a hub animation the popup opens at once, with no close callback.
				ArenaListPopupController popup = WindowsManager.Open<ArenaListPopupController>("Hail/2.0_MainHub/2.3.1_SearchArenaList", UILayer.POPUP, false);
				popup.Init(_currentLeague, GamedataProvider.Gamedata.SeasonTiersData.GetPlayerTierId());
			}
		}

		public void OnClickNews()
		{
			WindowsManager.Open<MessagingPopupController>("Hail/5.0_Messaging/5.0_MOTD_v2", UILayer.POPUP, false);
		}

		public void OnClickHistory()
		{
			WindowsManager.Open<MatchHistoryPopupController>("Hail/0.0_Global/9.0_History", UILayer.POPUP, false);
		}

		public void OnClickFight()
		{
			// Ignores taps while a search is open. The flag is set when the search screen opens
			// and cleared only by OnCancel.
			if (_searchingForMatch)
			{
				return;
			}
			
			// handle the request for the battle screen
			Action onConfirmAction = () =>
			{
				_HubAnim.Play(HUB_OUT);
				GlobalHudController hud = WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY);
				if (hud != null)
				{
					hud.Toggle(false);
				}

				ServiceLocator.Get<IUserStatProvider>().StoreCurrentUserStat();

				_searchingForMatch = true;
				SearchOpponentController searchOpponentScreen = WindowsManager.Open<SearchOpponentController>("Hail/2.0_MainHub/MainHubTabs/SearchForOpponents", UILayer.POPUP, false);
				searchOpponentScreen.Init(GamedataProvider.Gamedata.PvpLeaguesData.GetPlayerLeague(), GamedataProvider.Gamedata.SeasonTiersData.GetPlayerTier(), _onClickFight, OnCancel);
			};

			// spawn the confirm screen if we're not in an fte battle
			if (!FtueManager.InFteBattles())
			{
				// FTE battles skip the confirm popup and start the search directly.
				BattleConfirmPopupController confirmScreen = WindowsManager.Open<BattleConfirmPopupController>("Hail/2.0_MainHub/2.1.1_BattleConfirm", UILayer.POPUP, false);
				confirmScreen.Init(onConfirmAction);
			}
			else
			{
				onConfirmAction();
			}
		}

		public void OnClickSettings()
		{
			SettingsPopupController btn = WindowsManager.Open<SettingsPopupController>("Hail/2.0_MainHub/8.0_Settings", UILayer.POPUP, false);
			btn.Init();
		}

		public void OnClickLeaderboards()
		{
			WindowsManager.Open("Hail/Leaderboards/9.1_Leaderboards", UILayer.POPUP, false);
		}

		public void OnClickLiveEvents()
		{
			WindowsManager.Open("Hail/14.0_Events/14.0_EventsMain", UILayer.POPUP, false);
		}
		
		public void OnClickDailyLogin()
		{
			WindowsManager.Open("Hail/13.0_DailyLogin/13.0_DailyLogin", UILayer.POPUP, false);
		}
		
		private void OnCancel()
		{
			// Undoes the confirm action: the hub slides back in, the HUD is shown and the search
			// flag is cleared.
			_HubAnim.Play(HUB_IN);
			GlobalHudController hud = WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY);
			if (hud != null)
			{
				hud.Toggle(true);
			}
			_searchingForMatch = false;
		}

		#endregion

		#region Show View Ones

		private bool ShouldShowChestsFullPopup()
		{
			//This is the first time the chest manager has been shown in a day, tell the player
			bool showChestsFull = false;

			DateTime baseDate = new DateTime(1970, 1 ,1, 0, 0, 0 , DateTimeKind.Utc);
			// The server's UTC time in seconds is added to the Unix epoch to get a UTC date.
			DateTime currentTime = baseDate.AddSeconds(BELNEZA.Client.ClientManager.Instance.GetUTCTime());

			// The key includes the user ID, so each account on the device keeps its own last-shown
			// time.
			string key = BELNEZA.Client.ClientManager.Instance.User.Id + SLOTS_FULL_WARNING_KEY;

			if (PlayerPrefs.HasKey(key))
			{
				//If we are on a new day since last chest warning, show the popup
				double prevtime = 0;

				string rawtime = PlayerPrefs.GetString(key, string.Empty);
				if (!string.IsNullOrEmpty(rawtime))
				{
					// If the value cannot be parsed, prevtime stays zero, the epoch itself, which
					// counts as a different day.
					double.TryParse(PlayerPrefs.GetString(key), out prevtime);
				}
				
				DateTime prevsavedTime = baseDate.AddSeconds(prevtime);

				// Compares day, month and year in UTC, so 23:59 and 00:01 on the next day count as
				// different days.
				if (prevsavedTime.Day != currentTime.Day ||
				    prevsavedTime.Month != currentTime.Month ||
				    prevsavedTime.Year != currentTime.Year)
				{
					showChestsFull = true;
				}
				else
				{
					//Same day, it has already been shown today
					showChestsFull = false;
				}
			}
			else
			{
				//First time ever
				showChestsFull = true;
			}

			// The timestamp is rewritten on every call, including same-day calls.
			PlayerPrefs.SetString(key, BELNEZA.Client.ClientManager.Instance.GetUTCTime().ToString());
			return showChestsFull;
		}

		#endregion
	}
}
