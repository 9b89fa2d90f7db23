using Hail.Frontend.Chat;
using Hail.UI;
using System;
using UnityEngine;

namespace Hail {
    public class DeepLinksManager {

        public const string CHAOS_DEEP_LINK_PREFIX = "chaosbattleleague://";
        public const string HTTP_DEEP_LINK_PREFIX = "http://";
        public const string HTTPS_DEEP_LINK_PREFIX = "https://";

        public DeepLinksManager() {

        }

        public static void GoTo(string path) {
            if (path.StartsWith(CHAOS_DEEP_LINK_PREFIX)) {
                GoToChaosAt(path);
            } else if (path.StartsWith(HTTP_DEEP_LINK_PREFIX) || path.StartsWith(HTTPS_DEEP_LINK_PREFIX)) {
                Application.OpenURL(path);
            }
        }

        public static void GoToChaosAt(string path) {
            string chaosPath = path.Substring(CHAOS_DEEP_LINK_PREFIX.Length, path.Length - CHAOS_DEEP_LINK_PREFIX.Length);
            string[] levels = chaosPath.Split('/');
            if (levels.Length > 0) {
                string tab = levels[0];
                // Tab names are compared exactly, so an unknown or differently cased first segment
                // leaves the UI untouched.
                if (tab.Equals("store")) {
                    GoToChaosAtStore(levels);
                } else if (tab.Equals("loadout")) {
                    GoToChaosAtLoadoutTab(levels);
                } else if (tab.Equals("guilds")) {
                    GoToChaosAtGuildsTab(levels);
                } else if (tab.Equals("leaderboards")) {
                    GoToChaosAtLeaderboards(levels);
                } else if (tab.Equals("tournaments")) {
                    GoToChaosAtTournamentsTab(levels);
                } else if (tab.Equals("main")) {
                    GoToChaosAtMainTab(levels);
                }
            }
        }

        /// <summary>
        /// Empties the popup layer so a deep-link target is not hidden behind an open popup.
        /// </summary>
        private static void ClosePopups() {
            if (Hail.UI.WindowsManager.GetWindowCountForLayer(UILayer.POPUP) > 0) {
                Hail.UI.WindowsManager.CloseAllOnLayer(UILayer.POPUP);
            }
        }

        /// <summary>
        /// Returns null when no MainHubController is on the screen layer; every chaos route checks
        /// for that and then stops.
        /// </summary>
        private static MainHubController GetMainHub() {
            return WindowsManager.GetLayerComponent<MainHubController>(UILayer.SCREEN);
        }

        private static void GoToChaosAtStore(string[] levels) {
            MainHubController hub = GetMainHub();
            if (hub == null) {
                return;
            }
            ClosePopups();
            if (levels.Length > 1) {
                string section = levels[1];
                StoreController.Section sectionEnum = StoreController.Section.None;
                try {
                    // The segment is upper-cased and parsed case-insensitively, so any casing of a
                    // Section name matches. An unknown or empty segment (as from a trailing slash
                    // in "store/") throws, the catch swallows it, and sectionEnum stays None.
                    sectionEnum = (StoreController.Section)Enum.Parse(typeof(StoreController.Section), section.ToUpper(), true);
                } catch { }

                // With a second segment that names no section, the hub does not switch tabs at
                // all; only a bare "store" link falls through to the plain tab change below.
                if (sectionEnum != StoreController.Section.None) {
                    hub.GoToTab(MainHubController.HubScreens.Rewards);
                    // The store sits under the Rewards hub tab, so that tab is shown first and its
                    // controller is then asked to scroll to the section.
                    StoreTabController storeTab = hub.GetHubTabController<StoreTabController>(MainHubController.HubScreens.Rewards);
                    if (storeTab != null) {
                        storeTab.GoToSection(sectionEnum);
                    }
                }
            } else {
                hub.GoToTab(MainHubController.HubScreens.Rewards);
            }
        }

        private static void GoToChaosAtLoadoutTab(string[] levels) {
            MainHubController hub = GetMainHub();
            if (hub != null) {
                ClosePopups();
                hub.GoToTab(MainHubController.HubScreens.Loadout);
            }
        }

        private static void GoToChaosAtGuildsTab(string[] levels) {
            MainHubController hub = GetMainHub();
            if (hub != null) {
                ClosePopups();
                // A "guilds" link leads to the Chat hub tab.
                hub.GoToTab(MainHubController.HubScreens.Chat);
            }
        }

        private static void GoToChaosAtLeaderboards(string[] levels) {
            MainHubController hub = GetMainHub();
            if (hub != null) {
                ClosePopups();
                // The leaderboard opens as a popup, after ClosePopups has run, so it ends up as
                // the only popup.
                LeaderboardController prefab = WindowsManager.Open<LeaderboardController>("Hail/Leaderboards/9.1_Leaderboards", UILayer.POPUP, false);
                // Users is the default: a missing or unrecognised second segment keeps the user
                // board, and only "guilds" switches to the guild board.
                LeaderboardController.LeaderboardMode mode = LeaderboardController.LeaderboardMode.Users;
                if (levels.Length > 1) {
                    string level = levels[1];
                    if (level.Equals("users")) {
                        mode = LeaderboardController.LeaderboardMode.Users;
                    } else if (level.Equals("guilds")) {
                        mode = LeaderboardController.LeaderboardMode.Guilds;
                    }
                }
                // Init runs only if the window actually opened; the filter is always GLOBAL.
                if (prefab != null) {
                    prefab.Init(mode, LeaderboardController.LeaderboardFilter.GLOBAL);
                }
            }
        }

        private static void GoToChaosAtTournamentsTab(string[] levels) {
            MainHubController hub = GetMainHub();
            if (hub != null) {
                ClosePopups();
                // A "tournaments" link maps to the Rankings tab, and a "main" link maps to the
                // Battle tab below.
                hub.GoToTab(MainHubController.HubScreens.Rankings);
            }
        }

        private static void GoToChaosAtMainTab(string[] levels) {
            MainHubController hub = GetMainHub();
            if (hub != null) {
                ClosePopups();
                hub.GoToTab(MainHubController.HubScreens.Battle);
            }
        }

    }
}
