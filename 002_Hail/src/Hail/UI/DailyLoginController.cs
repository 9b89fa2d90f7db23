/*
 * Builds the daily login window: a calendar of day cells fed to a ScrollView through the delegate
 * methods, plus a panel showing progress toward the next player level and its rewards. Awake fills
 * both from ClientManager and GamedataManager data. SetUpDailyRewards derives each day's animation
 * state from the user's monthly login count and from the claimable flag that SetUpNextRewardGroup
 * computes from UTC calendar days. A finished cell reveal marks its config received and recomputes
 * the claim group and timer. Static helpers apply the same claim rule outside the window to keep a
 * single notification in step.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class DailyLoginController : WindowController, IScrollViewDelegate
    {
        // --- INSPECTOR ---
        [SerializeField] private PopupTopBarContainer _PopupTopBar;
        [SerializeField] private Animation _ContentAnim;
        [SerializeField] private ScrollView _ScrollView;
        [SerializeField] private TextMeshProUGUI _CalendarHeader;
        [SerializeField] private TimerWidgetController _NextRewardTimer;

        [SerializeField] private GameObject _ClaimRewardGroup;

        [SerializeField] private GameObject _LevelRewardsGroup;
        [SerializeField] private TextMeshProUGUI _NextLevelText;
        [SerializeField] private TextMeshProUGUI _CurrentLevel;
        [SerializeField] private ProgressBarController _CurrentXpBar;
        [SerializeField] private TextMeshProUGUI _NextLevelRewardsText;
        [SerializeField] private Transform _LevelRewardsContainer;

        // --- PROPERTIES ---
        private ScrollRect _scrollRect;
        /// <summary>
        /// Written by SetUpNextRewardGroup and read by the cell loop in SetUpDailyRewards, which is
        /// why that method calls it before building cells.
        /// </summary>
        private bool _hasClaimableReward;
        /// <summary>
        /// One config per gamedata reward day, in gamedata order, indexed directly by the
        /// ScrollView through CellCount and SetCell.
        /// </summary>
        private List<DailyLoginCellController.Config> _cellConfigs = new List<DailyLoginCellController.Config>();

        protected override void Awake()
        {
            _ScrollView.Delegate = this;
            _scrollRect = _ScrollView.GetComponent<ScrollRect>();
            if (_scrollRect != null)
            {
                // Scrolling stays off during the window intro; OnWindowIntroComplete turns it back
                // on.
                _scrollRect.enabled = false;
            }

            // Each setup returns early when the client or gamedata instances are missing, leaving
            // the inspector content as it is.
            SetUpNextLevelRewards();
            SetUpDailyRewards();
        }

        protected override void Start()
        {
            base.Start();

            if (_PopupTopBar != null)
            {
                _PopupTopBar.ToggleStoreButtons(false);
                _PopupTopBar.LockInput(true);
            }
        }

        protected override void OnWindowIntroComplete()
        {
            if (_scrollRect != null)
            {
                _scrollRect.enabled = true;
            }
        }

        public void OnClickClose()
        {
            Close();
        }

        public void OnClickCalendarInfo()
        {
            EventInfoPopupController eventInfoPopup = WindowsManager.Open<EventInfoPopupController>("Hail/10.0_Tournament/10.1.2_TournamentInfo", UILayer.POPUP, false);
            eventInfoPopup.Init("daily_login", "ID_HEADER_DAILYREWARD");
        }

        private void SetUpNextLevelRewards()
        {
            if (ClientManager.Instance == null || GamedataManager.Instance == null || GamedataManager.Instance.Gamedata == null)
            {
                return;
            }

            // Requirements are looked up for the next level, so a user at level 7 reads the entry
            // with key 8; no entry means there is no next level.
            var userLevel = (int) ClientManager.Instance.UserStat.Level;

            var levelReq = GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(userLevel + 1);

            if (_LevelRewardsGroup != null)
            {
                _LevelRewardsGroup.SetActive(levelReq != null);
            }

            if (levelReq == null)
            {
                // max level, expand daily rewards section
                var rectTransform = _ScrollView.GetComponent<RectTransform>();
                if (rectTransform != null)
                {
                    // Zero offsetMin and offsetMax stretch the rect to exactly its anchors, with
                    // no inset left for the hidden level panel.
                    rectTransform.offsetMax = Vector2.zero;
                    rectTransform.offsetMin = Vector2.zero;
                }

                return;
            }

            _NextLevelText.Text(string.Format(LocalizationProvider.Localize("ID_REACH_LEVEL"), userLevel + 1));
            _NextLevelRewardsText.Text(string.Format(LocalizationProvider.Localize("ID_LEVEL_REWARDS"), userLevel + 1));

            _CurrentLevel.Text(userLevel.ToString());

            if (_CurrentXpBar != null)
            {
                var xp = (int) ClientManager.Instance.UserStat.XP;
                // Progress is current XP over the next level's requirement: 150 XP with XpReq 300
                // gives 0.5 and the label "150/300".
                var progress = xp / (float) levelReq.XpReq;
                var xpText = xp + "/" + levelReq.XpReq;
                _CurrentXpBar.Set(progress, xpText);
            }

            if (_LevelRewardsContainer != null)
            {
                // add level rewards
                List<ProductDrop> consumables = levelReq.GetLevelDrops();
                for (var i = 0; i < consumables.Count; i++)
                {
                    // Each drop picks its cell prefab by layout name, so a layout value of "x"
                    // loads pf_store_item_x; SetParent with false keeps the prefab's local layout
                    // under the container.
                    string layout = consumables[i].GetLayout();
                    var storeItemCellPath = "Hail/4.0_Store/ItemLayouts/pf_store_item_" + layout;
                    StoreItemCell c = UIPrefabsManager.Load<StoreItemCell>(storeItemCellPath);
                    c.transform.SetParent(_LevelRewardsContainer, false);
                    c.Init(consumables[i], null);
                }
            }
        }

        private void SetUpDailyRewards()
        {
            if (ClientManager.Instance == null || GamedataManager.Instance == null || GamedataManager.Instance.Gamedata == null)
            {
                return;
            }

            // With a culture, the header format receives the current UTC month's full name in that
            // culture ("MMMM"); without one, a fixed header string is used.
            var culture = ClientManager.Instance.GetCultureInfo();
            if (culture != null)
            {
                _CalendarHeader.Text(string.Format(LocalizationManager.Instance.Localize("ID_24_DAILYLOGIN_HEADER_FORMAT"),
                    ClientManager.Instance.GetUTCDateTime().ToString("MMMM", culture)));
            }
            else
            {
                _CalendarHeader.Text(LocalizationManager.Instance.Localize("ID_24_DAILYLOGIN_HEADER"));
            }

            // Runs before the loop because it sets _hasClaimableReward and may reset MonthlyLogins
            // to 0 in a new month, and the cell states below read both.
            SetUpNextRewardGroup();

            var dailyLoginRewards = GamedataManager.Instance.Gamedata.DailyLoginRewards.Items;
            _cellConfigs.Clear();
            for (var i = 0; i < dailyLoginRewards.Count; i++)
            {
                var item = new DailyLoginCellController.Config();
                item.Day = dailyLoginRewards[i].Day;

                // Example with MonthlyLogins 3: days 1 to 3 are received, day 4 is open if a claim
                // is pending and upcoming if not, and day 5 onward are upcoming.
                if (item.Day <= ClientManager.Instance.User.MonthlyLogins)
                {
                    item.AnimState = "DailySlotReceived";
                }
                else if (item.Day == ClientManager.Instance.User.MonthlyLogins + 1)
                {
                    if (_hasClaimableReward)
                    {
                        item.AnimState = "DailySlotOpen";
                    }
                    else
                    {
                        item.AnimState = "DailySlotUpcoming";
                    }
                }
                else
                {
                    item.AnimState = "DailySlotUpcoming";
                }

                item.DailyLoginTopBar = _PopupTopBar;
                item.OnRevealComplete = OnRevealComplete;
                // A day counts as a chest whenever its Chest field is non-empty.
                item.IsChest = !string.IsNullOrEmpty(dailyLoginRewards[i].Chest);
                item.Drop = dailyLoginRewards[i].GetRewardDrop();

                _cellConfigs.Add(item);
            }

            _ScrollView.SetDirty();
            // Scrolls to index MonthlyLogins, which is the first unclaimed day when gamedata lists
            // days from 1 in order.
            _ScrollView.ScrollToIndex(ClientManager.Instance.User.MonthlyLogins, true);
        }

        /// <summary>
        /// Called by a cell when its reveal animation ends: the matching config (compared with ==)
        /// becomes received so the cell shows as claimed when next set, then the claim group and
        /// timer are recomputed from user data.
        /// </summary>
        private void OnRevealComplete(DailyLoginCellController.Config config)
        {
            _hasClaimableReward = false;
            for (var i = 0; i < _cellConfigs.Count; i++)
            {
                if (config == _cellConfigs[i])
                {
                    _cellConfigs[i].AnimState = "DailySlotReceived";
                }
            }

            SetUpNextRewardGroup();
        }

        private void SetUpNextRewardGroup()
        {
            if (ClientManager.Instance == null || ClientManager.Instance.User == null)
            {
                return;
            }

            // Both times are Unix-epoch seconds; converting them to UTC DateTime lets the claim
            // rule compare calendar days rather than elapsed time.
            var utcStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var utcDateTime = utcStart.AddSeconds(ClientManager.Instance.GetUTCTime());
            var lastClaimedRewardDate = utcStart.AddSeconds(ClientManager.Instance.User.LastLoginRewardClaimed);

            // When the month changes, the local login count resets to 0 before the claimable check.
            if (utcDateTime.Month != lastClaimedRewardDate.Month)
            {
                ClientManager.Instance.User.MonthlyLogins = 0;
            }

            // A claim opens once the UTC date differs from the last claim's date and reward days
            // remain: a claim at 23:50 checked at 00:10 the next UTC day already counts, while 23
            // hours within one UTC day do not.
            _hasClaimableReward = utcDateTime.Date != lastClaimedRewardDate.Date &&
                                  ClientManager.Instance.User.MonthlyLogins < GamedataManager.Instance.Gamedata.DailyLoginRewards.Items.Count;

            if (_hasClaimableReward)
            {
                if (_NextRewardTimer != null)
                {
                    _NextRewardTimer.gameObject.SetActive(false);
                }

                if (_ClaimRewardGroup != null)
                {
                    _ClaimRewardGroup.SetActive(true);
                }
            }
            else
            {
                if (_ClaimRewardGroup != null)
                {
                    _ClaimRewardGroup.SetActive(false);
                }

                if (_NextRewardTimer != null)
                {
                    DateTime nextRewardDate;
                    if (ClientManager.Instance.User.MonthlyLogins >= GamedataManager.Instance.Gamedata.DailyLoginRewards.Items.Count)
                    {
                        // we are at the end of the rewards loop, wait until they are reset to calculate this
                        var nextMonthUtc = utcDateTime.AddMonths(1);
                        // Only the year and month of the shifted date are kept, so even when
                        // AddMonths has to clamp a day such as the 31st, the result is midnight on
                        // the 1st of the next month.
                        nextRewardDate = new DateTime(nextMonthUtc.Year, nextMonthUtc.Month, 1, 0, 0, 0, DateTimeKind.Utc);
                    }
                    else
                    {
                        var nextDayUtc = utcDateTime.AddDays(1);
                        // Otherwise the next reward is at the following UTC midnight.
                        nextRewardDate = new DateTime(nextDayUtc.Year, nextDayUtc.Month, nextDayUtc.Day, 0, 0, 0, DateTimeKind.Utc);
                    }

                    // The timer receives that instant as whole seconds since the Unix epoch, with
                    // SetUpDailyRewards handed over as its callback so the calendar and claim
                    // state can be rebuilt.
                    var ts = nextRewardDate.ToUniversalTime() - utcStart;
                    var seconds = Math.Floor(ts.TotalSeconds);

                    _NextRewardTimer.gameObject.SetActive(true);
                    _NextRewardTimer.Init(seconds, SetUpDailyRewards, string.Empty);
                }
            }
        }

        // --- LIST SETTINGS ---
        public int CellCount()
        {
            return _cellConfigs.Count;
        }

        /// <summary>
        /// Every index maps to the same day cell prefab.
        /// </summary>
        public string GetCellPath(int index)
        {
            return "Hail/13.0_DailyLogin/DayCell";
        }

        /// <summary>
        /// Applies the config at index to the cell's DailyLoginCellController; a cell without that
        /// component is left as it is.
        /// </summary>
        public void SetCell(int index, ScrollViewCell cell)
        {
            var controller = cell.GetComponent<DailyLoginCellController>();
            if (controller != null)
            {
                controller.Init(_cellConfigs[index]);
            }
        }

        /// <summary>
        /// Static check for use outside the window. It follows the same once-per-UTC-day rule as
        /// SetUpNextRewardGroup, and counts no claimed days in a new month, but does not reset the
        /// month count.
        /// </summary>
        public static bool HasClaimableReward()
        {
            if (ClientManager.Instance == null || ClientManager.Instance.User == null ||
                GamedataManager.Instance == null || GamedataManager.Instance.Gamedata == null)
            {
                return false;
            }

            var utcStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var utcDateTime = utcStart.AddSeconds(ClientManager.Instance.GetUTCTime());
            var lastClaimedRewardDate = utcStart.AddSeconds(ClientManager.Instance.User.LastLoginRewardClaimed);

            // Example: with 30 reward days and MonthlyLogins 30 in the same month, no claim is
            // open; in a different month the stored count is ignored and only the date check
            // decides.
            if (utcDateTime.Month == lastClaimedRewardDate.Month &&
                ClientManager.Instance.User.MonthlyLogins >= GamedataManager.Instance.Gamedata.DailyLoginRewards.Items.Count)
            {
                return false;
            }

            return utcDateTime.Date != lastClaimedRewardDate.Date;
        }

        /// <summary>
        /// Keeps at most one DAILY_LOGIN notification while a claim is open, because storing is
        /// skipped when one already exists, and removes all of them otherwise.
        /// </summary>
        public static void UpdateDailyLoginNotifications()
        {
            if (HasClaimableReward())
            {
                StoreUnclaimedRewardNotifications();
            }
            else
            {
                RemoveUnclaimedRewardNotifications();
            }
        }

        private static void StoreUnclaimedRewardNotifications()
        {
            if (NotificationsManager.Instance.GetNotificationsCountForType(NotificationType.DAILY_LOGIN) <= 0)
            {
                NotificationsManager.Instance.StoreNewNotification(NotificationType.DAILY_LOGIN, "DAILY_LOGIN", null);
            }
        }

        private static void RemoveUnclaimedRewardNotifications()
        {
            NotificationsManager.Instance.RemoveAllNotifications(NotificationType.DAILY_LOGIN);
        }
    }
}
