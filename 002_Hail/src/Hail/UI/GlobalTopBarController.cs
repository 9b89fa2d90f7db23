/*
 * Drives the top HUD bar, which shows player level, XP progress and two currency counters, using
 * values from the user stat service and game data. Values travel as a TopBarStats snapshot.
 * CreateUpdateTopBarStats reads the current stats, and InternalUpdateBarValues or
 * InternalUpdateBarValuesAnimated push them to the widgets and store them in _lastStats, which
 * later animated updates start from. Static helpers find the bar on the overlay layer and forward
 * calls to the instance. A fly sequence shows a callout, moves an effect to the matching widget
 * and then animates that stat, while a static counter keeps the top bar shown until every running
 * sequence has ended.
 */
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using TMPro;
using BELNEZA.Events;
using BELNEZA.Client;
using BELNEZA.Client.Model;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using BELNEZA.IO;
using BELNEZA.Client.CommandMessages;
using UI;

namespace Hail.UI
{
	public class GlobalTopBarController : UIMonoBehaviour
	{
		[SerializeField]
		private ProgressBarController _PlayerXpBar;
		[SerializeField]
		private TextMeshProUGUI _PlayerXpText;
		[SerializeField]
		private UserStatBaseController _SoftCurrency;
		[SerializeField]
		private UserStatBaseController _HardCurrency;
		[SerializeField]
		private UserStatBaseController _PlayerLevel;
		[SerializeField]
		private List<GameObject> _StoreButtons;
		/// <summary>
		/// Effects currently in flight; forceVisible reports the bar as busy while this list is
		/// non-empty.
		/// </summary>
		private List<GameObject> _flyingFXList = new List<GameObject>();
		private CanvasGroup _canvasGroup;
		private RectTransform _rectTransform;
		private IUserStatProvider _statsProvider;
		/// <summary>
		/// Static, so it counts running fly sequences across all instances; the bar is refreshed
		/// and toggled off only when the count returns to zero.
		/// </summary>
		private static int _flySequenceCounter = 0;
		/// <summary>
		/// Last values pushed to the widgets. Animated updates start from a copy of this, and
		/// currency updates with a nonzero difference add to it instead of reading the service.
		/// </summary>
		private TopBarStats _lastStats = new TopBarStats();

		/// <summary>
		/// While set, USER_STATS_UPDATED events are ignored, so a running animation is not
		/// overwritten by a jump to the final values; UpdateBarValues and AnimateBarValues clear
		/// it.
		/// </summary>
		private bool _lockUpdates;

		System.Action<StoreController.Section> _onGoToStoreSection;

        #region Accessors
        /// <summary>
        /// Looks up the CanvasGroup once and adds one if the object has none, so callers always get
        /// a component back.
        /// </summary>
        public CanvasGroup CanvasGroup
		{
			get
			{
				if(_canvasGroup == null)
				{
					_canvasGroup = gameObject.GetComponent<CanvasGroup>();
					
					if(_canvasGroup == null)
					{
						_canvasGroup = gameObject.AddComponent<CanvasGroup>();
					}
				}
				
				return _canvasGroup;
			}
		}

		public RectTransform RectTransform
		{
			get
			{
				if (_rectTransform == null)
				{
					_rectTransform = GetComponent<RectTransform>();
				}

				return _rectTransform;
			}
		}

        /// <summary>
        /// Resolves the stat provider from the service locator on first use and caches it; each
        /// read returns the provider's current UserStat.
        /// </summary>
        private UserStat UserStat
		{
			get
			{
				if (_statsProvider == null)
					_statsProvider = ServiceLocator.Get<IUserStatProvider>();
				return _statsProvider.UserStat;
			}
		}
		#endregion

		#region SetUp/TearDown
		/// <summary>
		/// Stores the callback used by the plus buttons and hides the store buttons while the
		/// Rewards hub screen is locked.
		/// </summary>
		public void Init(System.Action<StoreController.Section> onGoToStoreSection)
		{
			_onGoToStoreSection = onGoToStoreSection;
			ToggleStoreButtons(!MainHubTabLockedController.IsScreenLocked(MainHubController.HubScreens.Rewards));
		}

		/// <summary>
		/// Refreshes immediately on enable because stat events raised while the bar was disabled
		/// were not received.
		/// </summary>
		void OnEnable()
		{
			InternalUpdateBarValues(CreateUpdateTopBarStats());
			GameEventsManager.Instance.RegisterListener("USER_STATS_UPDATED", OnUserStatUpdatedEvent);
		}
		
		void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener("USER_STATS_UPDATED", OnUserStatUpdatedEvent);
		}
		#endregion
		
		#region Events
		void OnUserStatUpdatedEvent()
		{
			if (_lockUpdates)
				return;

			InternalUpdateBarValues(CreateUpdateTopBarStats());
		}

        /// <summary>
        /// XpRequired is looked up for the next level; for example, a level 4 player gets the
        /// requirement for level 5.
        /// </summary>
        TopBarStats CreateUpdateTopBarStats()
        {
            TopBarStats stats = new TopBarStats();
            stats.Level = (int)UserStat.Level;
            stats.Xp = (int)UserStat.XP;
            stats.XpRequired = GamedataProvider.Gamedata.PlayerExperience.GetRequiredXpForLevel(stats.Level + 1);
            stats.SoftCurrency = (int)UserStat.SoftCurrency;
            stats.HardCurrency = UserStat.TotalPremiumCurrency;
            return stats;
        }

        void InternalUpdateBarValues(TopBarStats newStats)
        {
            _PlayerLevel.Set(newStats.Level);
            _SoftCurrency.Set(newStats.SoftCurrency);
            _HardCurrency.Set(newStats.HardCurrency);
            SetXP(newStats);
            _lastStats = newStats;
        }
		/// <summary>
		/// Only the two currency widgets and the XP bar report completion, so the counter starts at
		/// 3. The level widget is set inside SetXpAnimated's own flow.
		/// </summary>
		void InternalUpdateBarValuesAnimated(TopBarStats newStats, System.Action onComplete = null)
		{
            int statsToUpdate = 3;

            // count down number of things updating so the main onComplete will trigger once all are finished
            System.Action internalComplete = () =>
            {
                statsToUpdate--;
                if (statsToUpdate <= 0 && onComplete != null)
                    onComplete();
            };

            _SoftCurrency.SetAnimated(newStats.SoftCurrency, 1f, 0f, internalComplete);
			_HardCurrency.SetAnimated(newStats.HardCurrency, 1f, 0f, internalComplete);
            // The copy is taken before _lastStats is overwritten on the next line, so
            // SetXpAnimated can compare the old and new levels.
            SetXpAnimated(new TopBarStats(_lastStats), newStats, internalComplete);
            _lastStats = newStats;
        }
		#endregion

		#region XP Bar
		/// <summary>
		/// At or above max level, shows a full bar with localized max-level text. Otherwise shows a
		/// fraction: 150 of 600 XP gives 0.25 and the text "150/600". Does nothing when no bar is
		/// assigned.
		/// </summary>
		void SetXP(TopBarStats newStats)
		{
			if (_PlayerXpBar != null)
			{
                if (newStats.Level >= GamedataProvider.Gamedata.PlayerExperience.GetMaxLevel())
				{
					_PlayerXpBar.Set(1f, LocalizationProvider.Localize("ID_TOPBAR_MAX_LEVEL"));
				}
				else
				{
                    float progress = (float)newStats.Xp / (float)newStats.XpRequired;
                    string progressText = newStats.Xp.ToString() + "/" + newStats.XpRequired;
					_PlayerXpBar.Set(progress, progressText);
				}
			}
		}

		/// <summary>
		/// Picks one of three flows. Reaching max level fills the old bar and then shows the max
		/// text. A level-up fills the old bar, sets the level, resets the bar to zero and fills
		/// toward the new values. Any other change animates straight to the new XP. onComplete
		/// fires at the end of whichever flow runs.
		/// </summary>
		void SetXpAnimated(TopBarStats prevStats, TopBarStats newStats, System.Action onComplete)
		{
			int maxLevel = GamedataProvider.Gamedata.PlayerExperience.GetMaxLevel();
			int prevLevel = prevStats.Level;
			int displayLevel = newStats.Level;

			if (_PlayerXpBar != null)
			{
				if (displayLevel >= maxLevel)
				{
					// The player crossed into max level during this update.
					if (prevLevel < displayLevel)
					{
						int reqXp = prevStats.XpRequired;
	                    // Animating to reqXp/reqXp fills the bar completely before the max-level
	                    // text replaces it.
	                    AnimateXpBar(reqXp, reqXp, () => 
						{
		                    _PlayerXpBar.Set(1f, LocalizationProvider.Localize("ID_TOPBAR_MAX_LEVEL"));
							// at max level, so just set the level and move on
							_PlayerLevel.Set((int)UserStat.Level, true);

                            if (onComplete != null)
                                onComplete();
	                    });
					}
					else
					{
						// The player was already at max level before this update, so nothing is
						// animated and onComplete runs directly.
						_PlayerXpBar.Set(1f, LocalizationProvider.Localize("ID_TOPBAR_MAX_LEVEL"));
						_PlayerLevel.Set((int)UserStat.Level);

                        if (onComplete != null)
                            onComplete();
					}
				}
				else
				{
					float progress = GamedataProvider.Gamedata.PlayerExperience.CompletedLevelPercentage((int)UserStat.Level, (int)UserStat.XP);
					if(displayLevel > prevLevel)
					{
						int xpReq = GamedataProvider.Gamedata.PlayerExperience.FindByPK(prevLevel + 1).XpReq;
	                    // Fills the previous level's bar to 100% first; the nested callback then
	                    // sets the new level and starts the second fill from zero.
	                    AnimateXpBar(prevStats.XpRequired, prevStats.XpRequired, () => 
						{
							// player just leveled up, animate the other bar over
							_PlayerLevel.Set((int)UserStat.Level, true);
							_PlayerXpBar.Set(0f, "0/" + newStats.XpRequired);
	                    	AnimateXpBar(newStats.Xp, newStats.XpRequired, () => 
							{
                                if (onComplete != null)
                                    onComplete();
                            });
						});
					}
					else
					{
						// normal anim, just xp
	                    AnimateXpBar(newStats.Xp, newStats.XpRequired, () => 
						{
							if (onComplete != null)
                            	onComplete();
						});
					}
				}
			}
		}

		/// <summary>
		/// Text and bar animate toward the same target, but only the bar's completion is waited on.
		/// For example, 300 and 600 animate the text to "300/600" and the bar to 0.5.
		/// </summary>
		void AnimateXpBar(int targetXp, int targetRequired, System.Action onComplete)
		{
			_PlayerXpText.Animate(targetXp + "/" + targetRequired, 1);
			_PlayerXpBar.Animate((float)targetXp / (float)targetRequired, ()=> 
			{
				if (onComplete != null)
					onComplete();
			});
		}
		#endregion

		#region Update Values
		/// <summary>
		/// Finds the top bar on the overlay layer's GlobalHudController and refreshes it without
		/// animation; does nothing if there is no bar.
		/// </summary>
		public static void UpdateValues()
		{
			GlobalTopBarController bar = WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY).TopBar;
			
			if(bar != null)
			{
				bar.UpdateBarValues();
			}
		}

		/// <summary>
		/// Clears the lock before refreshing, so an explicit refresh also unlocks a locked bar.
		/// </summary>
		public void UpdateBarValues()
		{
			_lockUpdates = false;

			InternalUpdateBarValues(CreateUpdateTopBarStats());
		}

		/// <summary>
		/// Like UpdateValues but animated from the last shown values; onComplete is not invoked
		/// when no top bar exists.
		/// </summary>
		public static void AnimateBarValues(System.Action onComplete = null)
		{
			GlobalTopBarController bar = WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY).TopBar;
			
			if (bar != null)
			{
				bar._lockUpdates = false;

				bar.InternalUpdateBarValuesAnimated(bar.CreateUpdateTopBarStats(), onComplete);
			}
		}

		/// <summary>
		/// The lock stays until it is cleared here or by an update call, so stat events cannot
		/// interrupt the flows it wraps.
		/// </summary>
		public static void LockUpdates(bool locked)
		{
			GlobalTopBarController bar = WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY).TopBar;

			if (bar != null)
			{
				bar.LockStatUpdates(locked);
			}
		}

		public void LockStatUpdates(bool locked)
		{
			_lockUpdates = locked;
		}
		#endregion

		#region FX Events
		/// <summary>
		/// True while any fly sequence, currency tween, XP bar animation or flying effect is
		/// running, so the bar can be kept on screen.
		/// </summary>
		public bool forceVisible
		{
			get
			{
				return _flySequenceCounter > 0 || _SoftCurrency.Animating || _HardCurrency.Animating || _PlayerXpBar.IsPlaying() || _flyingFXList.Count > 0;
			}
		}

		public enum FXStatType
		{
			Xp,
			SoftCurrency,
			HardCurrency
		}

		/// <summary>
		/// Finds the overlay top bar itself. Unlike the overload below, it returns without calling
		/// onComplete when no bar is found.
		/// </summary>
		public static void PlayCurrencyFlySequence(int value, Color calloutTextColor, Vector3 origin, FXStatType type, System.Action onComplete = null)
		{
			GlobalTopBarController bar = WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY).TopBar;
			if (bar == null)
				return;

			PlayCurrencyFlySequenceForTopBar(bar, value, calloutTextColor, origin, type, onComplete);
		}

		/// <summary>
		/// The chain runs in order: increment the shared counter, show the top bar, show a "+value"
		/// callout, fly the effect to the matching widget, then animate the stat. When the counter
		/// falls back to zero after the last sequence, values are refreshed from the service and
		/// the top bar is hidden again.
		/// </summary>
		public static void PlayCurrencyFlySequenceForTopBar(GlobalTopBarController topBar, int value, Color calloutTextColor, Vector3 origin, FXStatType type, System.Action onComplete = null)
		{
			if (topBar == null)
			{
				if (onComplete != null)
					onComplete();
				return;
			}

			_flySequenceCounter++;
			// Forces the top bar on for the duration of the sequence.
			WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY).ToggleTopBar(true);
			GlobalCalloutsController.ShowCallout("+" + value, calloutTextColor, origin, "Hail/0.0_Global/CurrencyTextCallout", ()=> 
			{
				topBar.InternalPlayFlyFx(origin, type, ()=> 
				{
					System.Action localComplete = ()=> 
					{
						if (onComplete != null)
							onComplete();

						// Runs after the caller's onComplete and is clamped to zero, so the
						// counter cannot drift negative.
						_flySequenceCounter--;
						if(_flySequenceCounter <= 0)
						{
							_flySequenceCounter = 0;
							// The final refresh replaces values built up from differences with the
							// ones read from the service.
							UpdateValues();
							WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY).ToggleTopBar(false);
						}
					};
					// Currency types add value to the last shown amount rather than reading the
					// service.
					if (type == FXStatType.SoftCurrency)
					{
						topBar.InternalUpdateSoftCurrency(value, true, localComplete);
					}
					else if (type == FXStatType.HardCurrency)
					{
						topBar.InternalUpdateHardCurrency(value, true, localComplete);
					}
					else
					{
						// xp gain, update stats and animate
                        TopBarStats newStats = new TopBarStats(topBar._lastStats);
                        // XP gain reads level and XP from the service but keeps the last shown
                        // currency amounts, so the currencies do not jump during the XP animation.
                        newStats.Level = (int)topBar.UserStat.Level;
                        newStats.Xp = (int)topBar.UserStat.XP;
                        newStats.XpRequired = topBar.GamedataProvider.Gamedata.PlayerExperience.GetRequiredXpForLevel(newStats.Level + 1);
                        topBar.InternalUpdateBarValuesAnimated(newStats, localComplete);
					}
				});
			});
		}

		public static void PlayFlyFX(Vector3 origin, FXStatType type, System.Action onComplete = null)
		{
			GlobalTopBarController bar = WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY).TopBar;
			if (bar != null)
				bar.InternalPlayFlyFx(origin, type, onComplete);
		}
		
		/// <summary>
		/// Picks the effect prefab and target widget by stat type, and XP flies to the level
		/// widget. Any other value of type does nothing and onComplete is never called.
		/// </summary>
		public void InternalPlayFlyFx(Vector3 origin, FXStatType type, System.Action onComplete = null)
		{
			switch (type)
			{
			case FXStatType.Xp:
				FlyFx("Hail/FX/pf_fx_ui_stat_xp", origin, _PlayerLevel.FxTarget, onComplete);
				break;
			case FXStatType.SoftCurrency:
				FlyFx("Hail/FX/pf_fx_ui_stat_soft", origin, _SoftCurrency.FxTarget, onComplete);
				break;
			case FXStatType.HardCurrency:
				FlyFx("Hail/FX/pf_fx_ui_stat_hard", origin, _HardCurrency.FxTarget, onComplete);
				break;
			}
		}
		
		/// <summary>
		/// Loads the effect onto the overlay canvas at startPos and moves it linearly to the target
		/// over one second. On arrival it leaves _flyingFXList, calls onComplete, plays the
		/// target's effect and is removed from the canvas.
		/// </summary>
		void FlyFx(string fxPath, Vector3 startPos, UIFXController target, System.Action onComplete)
		{
			GameObject fx = UIPrefabsManager.Load(fxPath, false);
			WindowsManager.AddToCanvas(fx, UILayer.OVERLAY);
			fx.transform.position = startPos;
			_flyingFXList.Add(fx);
			LeanTween.move(fx, target.transform.position, 1f).setEase(LeanTweenType.linear).setOnComplete(()=> 
			{
				_flyingFXList.Remove(fx);

				if (onComplete != null)
					onComplete();

				if(target != null)
					target.PlayEC();
				
				WindowsManager.RemoveFromCanvas(fx);
			});
		}
		#endregion

		#region Currency
		/// <summary>
		/// With difference 0 the amount is re-read from the user stats; otherwise difference is
		/// added to the last shown value.
		/// </summary>
		public static void UpdateSoftCurrency(bool animated = false, int difference = 0, System.Action onComplete = null)
		{
			GlobalTopBarController bar = WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY).TopBar;

			if (bar != null)
			{
				bar.InternalUpdateSoftCurrency(difference, animated, onComplete);
			}
		}

        public static void UpdateSoftCurrency(GlobalTopBarController topBar, bool animated = false, int difference = 0, System.Action onComplete = null)
        {
            if (topBar != null)
            {
                topBar.InternalUpdateSoftCurrency(difference, animated, onComplete);
            }
        }

		/// <summary>
		/// For example, a last shown 1000 and a difference of 250 displays 1250, whatever the
		/// service holds. _lastStats is changed in place and then passed on as the new stats.
		/// </summary>
		public void InternalUpdateSoftCurrency(int difference, bool animated, System.Action onComplete)
		{
			if (difference == 0)
                _lastStats.SoftCurrency = (int)UserStat.SoftCurrency;
			else
                _lastStats.SoftCurrency = _lastStats.SoftCurrency + difference;

			if (animated)
                InternalUpdateBarValuesAnimated(_lastStats, onComplete);
			else
                InternalUpdateBarValues(_lastStats);
		}

		public static void UpdateHardCurrency(bool animated = false, int difference = 0,System.Action onComplete = null)
		{
			GlobalTopBarController bar = WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY).TopBar;
			
			if (bar != null)
			{
				bar.InternalUpdateHardCurrency(difference, animated, onComplete);
			}
		}

        public static void UpdateHardCurrency(GlobalTopBarController topBar, bool animated = false, int difference = 0, System.Action onComplete = null)
        {
            if (topBar != null)
            {
                topBar.InternalUpdateHardCurrency(difference, animated, onComplete);
            }
        }

        /// <summary>
        /// Follows the same rules as InternalUpdateSoftCurrency, with TotalPremiumCurrency as the
        /// source when difference is 0.
        /// </summary>
        public void InternalUpdateHardCurrency(int difference, bool animated, System.Action onComplete)
		{
			if (difference == 0)
                _lastStats.HardCurrency = UserStat.TotalPremiumCurrency;
			else
                _lastStats.HardCurrency = _lastStats.HardCurrency + difference;

			if (animated)
                InternalUpdateBarValuesAnimated(_lastStats, onComplete);
			else
                InternalUpdateBarValues(_lastStats);
		}
		#endregion

		#region Button Events
		/// <summary>
		/// Shows or hides every configured store button together.
		/// </summary>
		public void ToggleStoreButtons(bool on)
		{
			for(int i=0; i<_StoreButtons.Count; i++)
			{
				_StoreButtons[i].SetActive(on);
			}
		}

		/// <summary>
		/// Returns the overlay top bar's sizeDelta, or Vector2.one when no bar exists.
		/// </summary>
		public static Vector2 GetSize()
		{
			GlobalTopBarController bar = WindowsManager.GetLayerComponent<GlobalHudController>(UILayer.OVERLAY).TopBar;
			if(bar != null) 
				return bar.RectTransform.sizeDelta;

			return Vector2.one;
		}

		public void OnClickPlusSoftCurrency()
		{
			GoToStoreSection(StoreController.Section.SoftCurrency);
		}

		public void OnClickPlusHardCurrency()
		{
            GoToStoreSection(StoreController.Section.HardCurrency);
		}

		/// <summary>
		/// Does nothing until Init has supplied a callback.
		/// </summary>
		private void GoToStoreSection(StoreController.Section section)
		{
			if (_onGoToStoreSection != null)
			{
				_onGoToStoreSection(section);
			}
		}
		#endregion
		#region Data
		/// <summary>
		/// A plain value snapshot. The copy constructor lets animations keep the old values while
		/// _lastStats is replaced.
		/// </summary>
		public class TopBarStats
		{
			public int Level;
			public int Xp;
			public int XpRequired;
			public int SoftCurrency;
			public int HardCurrency;
			
			public TopBarStats(){}

			public TopBarStats(TopBarStats original)
			{
				Level = original.Level;
				Xp = original.Xp;
				XpRequired = original.XpRequired;
				SoftCurrency = original.SoftCurrency;
				HardCurrency = original.HardCurrency;
			}
		}
		#endregion
	}
}
