/*
 * Drives the main hub screen. It builds one tab per entry in _HubScreens through the ScrollTabView
 * delegate callbacks, mirrors those tabs on the global HUD's bottom bar, and keeps the bottom bar
 * highlight, top bar visibility and tab lock overlays in step with tab changes and level-ups. Tab
 * index i is treated as _HubScreens[i], because GetTabs and SetupBottomBar both walk that list in
 * order. Init must run first: it hands this controller to the tab view and caches the HUD and menu
 * config used by OnTabsSetup. After the hub fades in, a coroutine chains intro popups and reward
 * animations, picking a login or a return-to-hub sequence.
 */
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using UnityEngine;
using BELNEZA.Client.Model;
using BELNEZA.FTE;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;

namespace Hail.UI
{
    public class MainHubController : WindowController, ITabViewDelegate, ITabViewListener
    {
        
        /// <summary>
        /// Icons for the bottom bar buttons, indexed by tab position. _HubScreens must have no more
        /// than five entries, or CreateBottomBarButtonConfig indexes past the end of this array.
        /// </summary>
        string[] HubIconSprites = new string[]{"icon_store", "icon_deckmanagement", "icon_hub","icon_guilds", "icon_events"};
            
        public enum HubScreens
        {
            Rewards,
            Loadout,
            Battle,
            Chat,
            Rankings
        }

        [SerializeField]
        ScrollTabView _TabView;

        /// <summary>
        /// Tab order: a screen's position in this list is both its tab index and its bottom bar
        /// button index.
        /// </summary>
        [SerializeField] List<HubScreens> _HubScreens = new List<HubScreens>();
        /// <summary>
        /// During OnTabsSetup each screen listed here has its tab moved to the end of the sibling
        /// list, in list order, so later entries are drawn above earlier ones.
        /// </summary>
        [SerializeField] List<HubScreens> _HierarchyOrder = new List<HubScreens>();
        /// <summary>
        /// Screens for which the HUD top bar is hidden while their tab is current.
        /// </summary>
        [SerializeField] List<HubScreens> _NoTopBarScreens = new List<HubScreens>();

        /// <summary>
        /// GetDefaultTab uses this as the first tab. Init overwrites it with the value from the
        /// menu config.
        /// </summary>
        [SerializeField] HubScreens _StartScreen = HubScreens.Battle;

        GlobalHudController hudController;
        HailMenuMode.Config _config;

        #region Unity Methods
        /// <summary>
        /// The fade-in listener exists only while the component is enabled, so the intro flow
        /// starts only while the hub is active.
        /// </summary>
        void OnEnable()
        {
            GameEventsManager.Instance.RegisterListener("ON_HAIL_MENU_FADE_IN_COMPLETE", OnHubFadeIn);
        }

        void OnDisable()
        {
            GameEventsManager.Instance.UnregisterListener("ON_HAIL_MENU_FADE_IN_COMPLETE", OnHubFadeIn);
        }

        /// <summary>
        /// The level-up listener is kept for the object's whole lifetime, so tab locks refresh even
        /// while the hub is disabled. OnDestroy removes it.
        /// </summary>
        protected override void Awake()
        {
            base.Awake();
            GameEventsManager.Instance.RegisterListener("PLAYER_LEVEL_UP", SetTabLockedStates);
        }

        void OnDestroy()
        {
            GameEventsManager.Instance.UnregisterListener("PLAYER_LEVEL_UP", SetTabLockedStates);
        }
            
        #endregion
            
        /// <summary>
        /// Stores the config and makes this controller the tab view's delegate and listener.
        /// OnTabsSetup and OnTabChange read _config and hudController, so both are assigned here.
        /// </summary>
        public void Init(HailMenuMode.Config config)
        {
            _config = config;
            _StartScreen = config.HubScreen;
            hudController = FindObjectOfType<GlobalHudController>();
            _TabView.TabViewDelegate = this;
            _TabView.AddListener(this);
        }

        /// <summary>
        /// Builds one bottom bar button per hub screen, in tab order. Each button's id is the
        /// lowercased enum name, for example Battle gives "battle".
        /// </summary>
        void SetupBottomBar()
        {
            var buttonConfigs = new List<GlobalBottomBarController.BtnConfig>();
            for(int i = 0; i < _HubScreens.Count; i++)
            { 
                buttonConfigs.Add(CreateBottomBarButtonConfig(i, _HubScreens[i].ToString().ToLower()));
            }
            hudController.BottomBar.Init(buttonConfigs);
        }

        GlobalBottomBarController.BtnConfig CreateBottomBarButtonConfig(int index, string id)
        {
            // The click lambda captures this call's own index and id, so each button selects its
            // own tab.
            return new GlobalBottomBarController.BtnConfig()
            {
                Id = id,
				SpritePath = HubIconSprites[index],
                ButtonClickAction = () =>
                {
                    OnClickBottomBarButton(index, id);
                }
            };
        }

        void OnClickBottomBarButton(int index, string id)
        {
            _TabView.SelectTab(index, false);
        }

        /// <summary>
        /// Falls back to Battle when the tab view has no valid current tab, for example -1 or an
        /// index past the end of _HubScreens.
        /// </summary>
        public HubScreens GetCurrentTabType()
        {
            var tabIndex = _TabView.CurrentTab;
            if (tabIndex < 0 || tabIndex >= _HubScreens.Count)
            {
                return HubScreens.Battle;
            }
            return _HubScreens[tabIndex];
        }

        public void GoToTab(HubScreens tab)
        {
            // IndexOf gives -1 for a screen not in _HubScreens, and the range check below then
            // skips the selection. If the tab is already current, nothing is reselected.
            var tabIndex = _HubScreens.IndexOf(tab);
            if (tabIndex == _TabView.CurrentTab)
            {
                return;
            }

            if (tabIndex >= 0 && tabIndex < _TabView.TabCount)
            {
                _TabView.SelectTab(tabIndex, false);
            }
        }

        /// <summary>
        /// Returns null when the screen has no tab, or when its cell is not of type T, because the
        /// as cast yields null on a mismatch.
        /// </summary>
        public T GetHubTabController<T>(HubScreens tab) where T : TabViewCell
        {
            var tabController = default(T);
            var tabIndex = _HubScreens.IndexOf(tab);
            if(tabIndex >= 0 && tabIndex < _TabView.TabCount)
            {
                var cell = _TabView.GetTab(tabIndex);
                if (cell != null)
                {
                    tabController = cell as T;
                }
            }
            return tabController;
        }

        public void ToggleScrollView(bool on)
        {
            if (_TabView != null)
            {
                // Switches both the scroll behaviour and the tab view component itself, so the
                // component's per-frame callbacks stop as well when off.
                _TabView.ToggleScrollView(on);
                _TabView.enabled = on;
            }
            
        }

        /// <summary>
        /// Callback handed to the pre-battle screen in OnTabsSetup. It loads the game mode through
        /// the active HailMenuMode, with Battle as the hub screen.
        /// </summary>
        void StartMasterScene(HailMatchFoundResponse matchResponse)
        {
            HailMenuMode hailMenu = GameModeManager.Instance.GameModeObject.GetComponent<HailMenuMode>();
            hailMenu.LoadIntoHailGameMode(matchResponse, HubScreens.Battle);
        }

        /// <summary>
        /// LoginFlow picks the first-login sequence; any other fade-in runs the return-to-hub
        /// sequence.
        /// </summary>
        public void OnHubFadeIn()
        {
            if (HailMenuMode.LoginFlow())
            {
                StartCoroutine(LoginIntroFlow());
            }
            else
            {
                StartCoroutine(ReturnToHubIntroFlow());
            }
        }

        /// <summary>
        /// Opens one season results popup per reward, going from the last list entry to the first,
        /// and waits for each popup's close callback before opening the next. With three rewards it
        /// shows index 2, then 1, then 0, removing each one after its popup closes.
        /// </summary>
        IEnumerator ShowSeasonRewards()
        {
            List<Gift> seasonRewards = ClientManager.Instance.GiftService.GetSortedPlayerSeasonRewards();
            if (seasonRewards != null && seasonRewards.Count > 0)
            {
                bool wait = false;
                for (int i = (seasonRewards.Count - 1); i >= 0; i--)
                {
                    wait = true;
                    Gift seasonReward = seasonRewards[i];
                    SeasonResultsPopupController seasonResultsPopup = WindowsManager.Open<SeasonResultsPopupController>(
                        "Hail/5.0_Messaging/SeasonsResults", UILayer.POPUP, false);
                    seasonResultsPopup.Init(seasonReward, () =>
                    {
                        wait = false;
                    });
                    
                    while (wait)
                    {
                        yield return null;
                    }

                    seasonRewards.RemoveAt(i);
                }
            }
        }

        /// <summary>
        /// Runs only outside the tutorial, and each step yields until the previous popup is gone
        /// before starting the next. The popup wait loops rely on Unity's overloaded null check,
        /// which turns true once the window's object is destroyed.
        /// </summary>
        IEnumerator LoginIntroFlow()
        {
            if (!FtueManager.InTutorial)
            {
                //Update the chain of messages
                //It should be in the following order
                //SeasonReset
                //Daily Login
                //Messages
                //BattleRewards
                
                yield return StartCoroutine(ShowSeasonRewards());
                
                DailyLoginController.UpdateDailyLoginNotifications();
                if (DailyLoginController.HasClaimableReward())
                {
                    GameObject dailyLogin = WindowsManager.Open("Hail/13.0_DailyLogin/13.0_DailyLogin",
                        UILayer.POPUP, false);
                    while (dailyLogin != null)
                    {
                        yield return null;
                    }
                }
                
                //Show news
                if (MessagingPopupController.CheckNewsAfterLastLogin())
                {
                    MessagingPopupController mPopup = WindowsManager.Open<MessagingPopupController>("Hail/5.0_Messaging/5.0_MOTD_v2",
                        UILayer.POPUP, false);
                    while (mPopup != null)
                    {
                        yield return null;
                    }
                }

                bool wait = false; //In case we need to wait on a callback before continuing
                
                // The hub is looked up on the SCREEN layer rather than taken from this instance.
                // Battle rewards play only when that hub's current tab is Battle.
                MainHubController mainHub = WindowsManager.GetLayerComponent<MainHubController>(UILayer.SCREEN);
                
                //Rewards are now dispensed if user is on Battle tab
                if (mainHub != null)
                {
                    wait = false;
                    
                    //Show battle rewards
                    if (mainHub.GetCurrentTabType() == HubScreens.Battle)
                    {
                        PreBattleScreenController preBattle = GetBattleScreen();
                        if (preBattle != null)
                        {
                            // wait is set only when a battle screen exists, so without one the
                            // loop below falls straight through.
                            wait = true;
                            preBattle.PlayBattleRewards(() =>
                            {
                                wait = false;
                            });
                        }
                        while (wait)
                        {
                            yield return null;
                        }
                        
                    }

                }
                
                
                // The donation check is given a null callback, so it is not waited on.
                ChatManager.Instance.CheckForDonationsWhileAway(null);
            }
            
        }

        /// <summary>
        /// Waits for every popup to close, then, outside the tutorial, refreshes daily login
        /// notifications and shows season rewards. The rest depends on the current tab. On Battle
        /// it plays battle rewards, waits for the donation check and then triggers the rate-app
        /// prompt. On Rankings it waits for the rankings intro, starts the donation check with the
        /// rate-app prompt as its callback, and refreshes the battle screen's quest. On any other
        /// tab it only starts the donation check.
        /// </summary>
        IEnumerator ReturnToHubIntroFlow()
        {
            bool wait = false;

            // Wait until all popups are closed.
            while (WindowsManager.GetWindowCountForLayer(UILayer.POPUP) > 0)
            {
                yield return null;
            }


            if (!FtueManager.InTutorial)
            {
                DailyLoginController.UpdateDailyLoginNotifications();
                yield return StartCoroutine(ShowSeasonRewards());
            }

            MainHubController mainHub = WindowsManager.GetLayerComponent<MainHubController>(UILayer.SCREEN);
            //Rewards are now dispensed if user is on Battle tab
            if (mainHub != null)
            {
                //Show battle rewards
                if (mainHub.GetCurrentTabType() == HubScreens.Battle)
                {
                    PreBattleScreenController preBattle = GetBattleScreen();
                    if (preBattle != null)
                    {
                        wait = true;
                        preBattle.PlayBattleRewards(() =>
                        {
                            wait = false;
                        });
                    }
                    while (wait)
                    {
                        yield return null;
                    }

                    //Check donations received while away.
                    wait = true;
                    // wait was set back to true just before this call, so the loop below holds
                    // until the donation callback clears it.
                    ChatManager.Instance.CheckForDonationsWhileAway(() =>
                    {
                        wait = false;
                    });
                    while (wait)
                    {
                        yield return null;
                    }

                    global::UI.RateMyAppUtil.Trigger();
                }
                //Show rankings rewards
                else if (mainHub.GetCurrentTabType() == HubScreens.Rankings)
                {
                    // The enum value of Rankings is used directly as the tab index, so this finds
                    // the rankings tab only when _HubScreens lists it at that position.
                    TabViewCell view = _TabView.GetTab((int)HubScreens.Rankings);
                    if (view != null)
                    {
                        var rankingsTabController = view.GetComponent<RankingsTabController>();
                        if (rankingsTabController != null)
                        {
                            wait = true;
                            rankingsTabController.PlayIntro(() =>
                            {
                                wait = false;
                            });
                        }
                    }
                    while (wait)
                    {
                        yield return null;
                    }

                    //Check donations received while away.
                    ChatManager.Instance.CheckForDonationsWhileAway(() =>
                    {
                        global::UI.RateMyAppUtil.Trigger();
                    });

                    // Once the rankings intro has finished, the quest on the battle tab is
                    // refreshed. This happens without waiting for the donation check started
                    // above.
                    PreBattleScreenController preBattle = GetBattleScreen();
                    if (preBattle != null)
                    {
                        preBattle.UpdateQuest();
                    }
                }
                //On all other tabs
                else
                {
                    //Check donations received while away.
                    ChatManager.Instance.CheckForDonationsWhileAway(null);
                }
                
            }
        }

        /// <summary>
        /// Uses the enum value of Battle directly as the tab index. Returns that tab's
        /// PreBattleScreenController, or null when the tab is missing or lacks the component.
        /// </summary>
        PreBattleScreenController GetBattleScreen()
        {
            TabViewCell view = _TabView.GetTab((int)HubScreens.Battle);
            if (view != null)
            {
                PreBattleScreenController preBattle = view.GetComponent<PreBattleScreenController>();
                return preBattle;
            }

            return null;
        }

        #region ITabViewDelegate Methods
        /// <summary>
        /// Returns the enum's numeric value as the tab index, not the screen's position in
        /// _HubScreens.
        /// </summary>
        public int GetDefaultTab()
        {
            return (int)_StartScreen;
        }

        /// <summary>
        /// Loads one tab prefab per hub screen, named from the lowercased enum name (Battle loads
        /// MainHubTab_battle), and advances the loading screen once per tab. Each tab is tagged
        /// with its screen and given a CanvasGroup that blocks raycasts and is interactable. The
        /// returned list follows _HubScreens order.
        /// </summary>
        public List<TabViewCell> GetTabs()
        {
            List<TabViewCell> tabs = new List<TabViewCell>();

            for (int i = 0, n = _HubScreens.Count; i < n; i++)
            {
                MainHubTabController hubTab = UIPrefabsManager.Load<MainHubTabController>("Hail/2.0_MainHub/MainHubTabs/MainHubTab_" + _HubScreens[i].ToString().ToLower());
                LoadingScreenManager.Instance.Progress();
                global::UI.TitleScreenController.currentLoadCount++;
                hubTab.HubScreenType = _HubScreens[i];
                var canvasGroup = hubTab.gameObject.AddComponent<CanvasGroup>();
				canvasGroup.blocksRaycasts = true;
				canvasGroup.interactable = true;
                tabs.Add(hubTab.tabViewComponent);
            }

            return tabs;
        }

        /// <summary>
        /// Order matters here. The bottom bar and the pre-battle screen are set up first, then tabs
        /// are restacked per _HierarchyOrder, then lock overlays are applied, and only after that
        /// is the default tab selected.
        /// </summary>
        public void OnTabsSetup()
        {
            SetupBottomBar();
            TabViewCell cell = _TabView.GetTab((int)HubScreens.Battle);
            if (cell != null)
            {
                PreBattleScreenController preBattle = cell.GetComponent<PreBattleScreenController>();
                preBattle.Init(_config, StartMasterScene);
            }

            for (int i = 0, n = _HierarchyOrder.Count; i < n; i++)
            {
                // Each listed tab is moved to the end of its parent in turn, so the last entry in
                // _HierarchyOrder ends up drawn on top.
                TabViewCell tabCell = _TabView.GetTab((int)_HierarchyOrder[i]);
                tabCell.transform.SetAsLastSibling();
            }

            SetTabLockedStates();

            //Automatically open the right menu
            _TabView.SelectTab(GetDefaultTab(), true);
        }

        /// <summary>
        /// Does nothing when Setup.FTEEnabled is false. Otherwise each tab that has a
        /// MainHubTabController adds or removes its lock overlay.
        /// </summary>
        void SetTabLockedStates()
        {
            if (!Setup.FTEEnabled)
            {
                return;
            }
            for (int i = 0; i < _TabView.TabCount; i++)
            {
                TabViewCell cell = _TabView.GetTab(i);
                MainHubTabController tab = cell.GetComponent<MainHubTabController>();
                if (tab != null)
                {
                    tab.UpdateTabLock();
                }
            }
        }
        #endregion

        #region ITabViewListener Methods

        /// <summary>
        /// Syncs the bottom bar highlight and broadcasts an event named after the new screen, for
        /// example Chat gives hub_tab_selected_chat. The top bar is shown unless the screen is in
        /// _NoTopBarScreens.
        /// </summary>
        public void OnTabChange(int previousTab, int currentTab)
        {
            hudController.BottomBar.SetCurrent(currentTab);
            GameEventsManager.Instance.BroadcastMessage("hub_tab_selected_" + _HubScreens[currentTab].ToString().ToLower());
            if (_NoTopBarScreens.Contains(_HubScreens[currentTab]))
            {
                hudController.ToggleTopBar(false);
            }
            else
            {
                hudController.ToggleTopBar(true);
            }
        }

        /// <summary>
        /// Indexes _HubScreens directly with the current tab, so unlike GetCurrentTabType it needs
        /// a valid current tab.
        /// </summary>
        public bool ShouldShowBarForCurrentScreen()
        {
            if (_NoTopBarScreens.Contains(_HubScreens[_TabView.CurrentTab])) return false;

            return true;
        }
        #endregion

    }
}
