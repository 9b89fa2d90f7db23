/*
 * Feeds a ScrollView with leaderboard rows for users, guilds or the previous user season, in a
 * global or a local scope, and acts as the view's delegate. SetMode is the entry point: it records
 * mode, scope and leaderboard type, redraws from the cached lists, then either requests fresh data
 * from GuildService or reuses the cache, and ends in ToggleNoInfoMsg, which shows either the rows
 * or a message. The ScrollView then pulls CellCount, GetCellPath and SetCell, which all read the
 * mode, scope and list fields that SetMode set, so those fields must be set before the view is
 * dirtied. A one-second timer coroutine raises refetch flags every 60 seconds, so the next SetMode
 * for a global list goes back to the server. Around the list, a fixed slot shows the user's own
 * entry and a season header shows the previous season's top players.
 */
using System;
using System.Collections.Generic;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.UI.Extensions;
using System.Collections;
using TMPro;

namespace Hail.UI
{
    /// <summary>
    /// Supplies a cell count, a prefab path per index and the contents of each cell to the
    /// ScrollView, all derived from the current mode, the scope flag and the cached lists.
    /// </summary>
    public class LeaderboardScrollViewController : UIMonoBehaviour, IScrollViewDelegate
    {
        /// <summary>
        /// Receives this controller as its delegate in Awake; its Padding.w is read as the base
        /// bottom padding and rewritten when the fixed slot shows or hides.
        /// </summary>
        [SerializeField]
        protected ScrollView _ScrollView;
        /// <summary>
        /// Single group used for both the loading text and the no-info text; ToggleLoading and
        /// ToggleNoInfoMsg both switch it.
        /// </summary>
        [SerializeField]
        protected GameObject _NoLeaderboardInfoMsg;
        [SerializeField]
        protected TextMeshProUGUI _NoLeaderboardInfoText;
        [SerializeField]
        private LeaderboardPlayerCell _UserFixedSlot;
        [SerializeField]
        private LeaderboardSeasonHeaderCell _SeasonHeader;

        /// <summary>
        /// Set to Users in Awake and afterwards only in SetMode; CellCount, GetCellPath and SetCell
        /// all switch on it.
        /// </summary>
        protected LeaderboardController.LeaderboardMode _currentMode;

        /// <summary>
        /// Passed to the season header in SetSeasonHeader; the header's OnClickView invokes it.
        /// </summary>
        public Action OnClickPreviousLeaderboard;

        //global guild leaderboards
        private List<BELNEZA.Client.Service.GuildsLeaderboardInfo> _globalGuildsLeaderboard = new List<BELNEZA.Client.Service.GuildsLeaderboardInfo>();
        //local guild leaderboards
        private List<BELNEZA.Client.Service.GuildsLeaderboardInfo> _localGuildsLeaderboard = new List<BELNEZA.Client.Service.GuildsLeaderboardInfo>();

        //global user leaderboards
        private List<BELNEZA.Client.Service.UserLeaderboardInfo> _globalUserLeaderboards = new List<BELNEZA.Client.Service.UserLeaderboardInfo>();
        //local user leaderboards
        private List<BELNEZA.Client.Service.UserLeaderboardInfo> _localUserLeaderboards = new List<BELNEZA.Client.Service.UserLeaderboardInfo>();

        /// <summary>
        /// Previous season's top entries, taken from the global current-season users response and
        /// handed to the season header.
        /// </summary>
        private List<BELNEZA.Client.Service.UserLeaderboardInfo> _top3PreviousSeason = new List<BELNEZA.Client.Service.UserLeaderboardInfo>();
        /// <summary>
        /// Rows for UsersPreviousSeason mode; CellCount adds one extra cell for a header row in
        /// front of them.
        /// </summary>
        private List<BELNEZA.Client.Service.UserLeaderboardInfo> _previousSeasonLeaderboards = new List<BELNEZA.Client.Service.UserLeaderboardInfo>();

        /// <summary>
        /// User's own entry from the local response; shown in the fixed slot when _global is false.
        /// </summary>
        private BELNEZA.Client.Service.UserLeaderboardInfo _LocalUserInfo;
        /// <summary>
        /// User's own entry from the global current-season response; shown in the fixed slot when
        /// _global is true.
        /// </summary>
        private BELNEZA.Client.Service.UserLeaderboardInfo _GlobalUserInfo;
        /// <summary>
        /// Created in Start; each newly received user or guild list is passed to it together with
        /// the scope and the leaderboard type.
        /// </summary>
        private LeaderboardDiff _leaderboardDiff;

        //if true it's global leaderboard else is true local leadeboard
        private bool _global;

        /// <summary>
        /// Localized texts read once in Start; ToggleNoInfoMsg picks the global or the local one by
        /// scope, and ToggleLoading uses the loading one.
        /// </summary>
        private string _noGlobalMsg;
        private string _noLocalMsg;
        private string _loadingMsg;
        /// <summary>
        /// Base bottom padding captured in Awake before any slot space is added, so
        /// SetFixedSlotInfo adds the slot height to the same base each time instead of stacking it.
        /// </summary>
        private float _originalBottomPadding;

        /// <summary>
        /// Type from the last SetMode call; a different type forces both refetch flags on.
        /// </summary>
        private LeaderboardType _leaderboardType;

        /// <summary>
        /// Interval for TimerRoutine: with 60 the flags are raised 60, 120, 180… seconds after the
        /// routine starts.
        /// </summary>
        private float _callFrequencySeconds = 60; //seconds
        /// <summary>
        /// One cached yield instruction reused for every tick instead of allocating one per second.
        /// </summary>
        private WaitForSeconds _oneSecond = new WaitForSeconds(1);
        /// <summary>
        /// Refetch flags: true at start, after a leaderboard type change and at each timer
        /// interval, and cleared when a global request is sent. _shouldCallGetUsers is shared by
        /// the current-season and previous-season global user requests, so sending either one
        /// clears it for both.
        /// </summary>
        private bool _shouldCallGetUsers = true;
        private bool _shouldCallGetGuilds = true;

        /// <summary>
        /// Optional component on the same object; initialized in Awake only when present.
        /// </summary>
        private UI_ScrollRectOcclusion _occlusion;

        #region Initialization
        void Awake()
        {
            if (_ScrollView != null)
            {
                // From here on the ScrollView pulls its cell count, prefab paths and cell contents
                // from this controller.
                _ScrollView.Delegate = this;
            }

            _currentMode = LeaderboardController.LeaderboardMode.Users;

            // Must be read before SetFixedSlotInfo first changes Padding.w.
            _originalBottomPadding = _ScrollView.Padding.w;

            _occlusion = GetComponent<UI_ScrollRectOcclusion>();
            if (_occlusion != null)
            {
                _occlusion.Init();
            }
        }

        void Start()
        {
            // Created here, so SetMode callbacks that call into it rely on Start having run.
            _leaderboardDiff = new LeaderboardDiff();

            _noGlobalMsg = LocalizationManager.Instance.Localize("ID_21_LEADERBOARD_NO_INFO");
            _noLocalMsg = LocalizationManager.Instance.Localize("ID_21_LEADERBOARD_LOCAL_NO_INFO");
            _loadingMsg = LocalizationManager.Instance.Localize("ID_GLOBAL_LOADING");

            if (_NoLeaderboardInfoText != null)
            {
                // The info text starts on the loading text until a request completes.
                _NoLeaderboardInfoText.text = _loadingMsg;
            }
        }

        void OnEnable()
        {
            StopCoroutine(TimerRoutine());
            // Starts the refetch timer again; its second count begins at zero on each start.
            StartCoroutine(TimerRoutine());
        }

        void OnDisable()
        {
            StopCoroutine(TimerRoutine());
        }
        #endregion


        //Update the fixed slot with the respective information hide the slot if there is no info.
        private void SetFixedSlotInfo(bool visible = true)
        {
            if (_UserFixedSlot != null)
            {
                // The slot shows only in Users mode with visible true and a non-null entry for the
                // selected scope; every other case hides it and restores the base padding.
                if (_currentMode == LeaderboardController.LeaderboardMode.Users && visible)
                {
                    BELNEZA.Client.Service.UserLeaderboardInfo info = null;
                    if (_global)
                    {
                        info = _GlobalUserInfo;
                    }
                    else
                    {
                        info = _LocalUserInfo;
                    }

                    if (info != null)
                    {
                        _UserFixedSlot.Init(info, false);

                        // Bottom padding grows by the slot height to leave room below the last row
                        // for the pinned slot. For example, a base of 20 and a slot height of 100
                        // give 120.
                        _ScrollView.Padding.w = _originalBottomPadding + _UserFixedSlot.RectTransform.rect.height;
                        _UserFixedSlot.gameObject.SetActive(true);
                    }
                    else
                    {
                        _ScrollView.Padding.w = _originalBottomPadding;
                        _UserFixedSlot.gameObject.SetActive(false);
                    }
                }
                else
                {
                    _ScrollView.Padding.w = _originalBottomPadding;
                    _UserFixedSlot.gameObject.SetActive(false);
                }
            }
        }

        #region ScrollView
        public void SetMode(LeaderboardController.LeaderboardMode mode, bool global, LeaderboardType leaderboardType)
        {
            // A new leaderboard type makes the cached global lists stale, so both flags force a
            // request; local lists are requested only when empty and do not depend on these flags.
            if (_leaderboardType != leaderboardType)
            {
                _shouldCallGetUsers = true;
                _shouldCallGetGuilds = true;
            }
			_leaderboardType = leaderboardType;
            _currentMode = mode;
            _global = global;

            // Captured by the response callbacks below. It stays 0 unless a successful response
            // brings a non-empty list, so errors and empty replies both end in the no-info
            // message.
            int count = 0;
            // Redraws at once with whatever list the new mode and scope already hold, before any
            // request returns.
            _ScrollView.SetDirty();
            RefreshView();

            switch (_currentMode)
            {
                case LeaderboardController.LeaderboardMode.Users:
                {
                        if (global)
                        {
                            // Requests when the cache is null or empty or the flag is up;
                            // otherwise the cache is shown as it is.
                            if (_globalUserLeaderboards == null || _globalUserLeaderboards.Count <= 0 || _shouldCallGetUsers)
                            {
                                // Hides the fixed slot and shows the loading text until the
                                // callback runs.
                                ToggleLoading(true);
                                // No global current-season user request is sent for RAINBOW_ROAD;
                                // the loading state gives way to the no-info message and the flag
                                // below is still cleared.
                                if (_leaderboardType != LeaderboardType.RAINBOW_ROAD)
                                {
                                    BELNEZA.Client.ClientManager.Instance.GuildService.GetGlobalUserLeaderboard((err, usersLeaderboard) =>
                                    {
                                        ToggleLoading(false);
                                        if (err == null)
                                        {
                                            // Empties the old list, then points the field at the
                                            // response's list; a null response list leaves the
                                            // field null, which CellCount treats as zero rows.
                                            _globalUserLeaderboards?.Clear();
                                            _globalUserLeaderboards = usersLeaderboard.Current.TopLeaderboardList;
                                            _leaderboardDiff.GetChangeForUsers(global, _globalUserLeaderboards, leaderboardType);
                                            _GlobalUserInfo = usersLeaderboard.Current.User;

                                            // Previous season's top entries arrive with the same
                                            // response and reach the season header at the next
                                            // RefreshView.
                                            _top3PreviousSeason = usersLeaderboard.Previous.TopLeaderboardList;

                                            if (_globalUserLeaderboards != null && _globalUserLeaderboards.Count > 0)
                                            {
                                                RefreshView();
                                                count = _globalUserLeaderboards.Count;
                                            }
                                        }

                                        ToggleNoInfoMsg(count, global);
                                    });
                                }
                                else
                                {
                                    ToggleNoInfoMsg(_globalUserLeaderboards == null ? 0 : _globalUserLeaderboards.Count, global);
                                }

                                _shouldCallGetUsers = false;
                            }
                            else
                            {
                                RefreshView();
                                ToggleNoInfoMsg(_globalUserLeaderboards.Count, global);
                            }
                        }
                        else
                        {
                            // Local user rows are requested only when the cache is null or empty;
                            // the refetch flags are not checked here.
                            if (_localUserLeaderboards == null || _localUserLeaderboards.Count <= 0)
                            {
                                ToggleLoading(true);
                                BELNEZA.Client.ClientManager.Instance.GuildService.GetLocalUserLeaderboard((err, usersLeaderboard) =>
                                {
                                    ToggleLoading(false);
                                    if (err == null)
                                    {
                                        _localUserLeaderboards?.Clear();
                                        _localUserLeaderboards = usersLeaderboard.TopLeaderboardList;
                                        _leaderboardDiff.GetChangeForUsers(global, _localUserLeaderboards, leaderboardType);
                                        _LocalUserInfo = usersLeaderboard.User;

                                        if (_localUserLeaderboards != null && _localUserLeaderboards.Count > 0)
                                        {
                                            RefreshView();
                                            count = _localUserLeaderboards.Count;
                                        }
                                    }

                                    ToggleNoInfoMsg(count, global);
                                });
                            }
                            else
                            {
                                // The view was already redrawn at the top of SetMode, so only the
                                // message and fixed slot state are updated.
                                ToggleNoInfoMsg(_localUserLeaderboards.Count, global);
                            }
                        }
                        break;

                }
                case LeaderboardController.LeaderboardMode.Guilds:
                {
                        if (global)
                        {
                            if (_globalGuildsLeaderboard == null || _globalGuildsLeaderboard.Count <= 0 || _shouldCallGetGuilds)
                            {
                                ToggleLoading(true);
                                // One callback shared by both guild request variants; only the
                                // request method differs by leaderboard type.
                                System.Action<BELNEZA.Client.ResponseError, BELNEZA.Client.Service.GuildsLeaderboardResponse> complete = (err, guildsLeaderboard) =>
                                {
                                    ToggleLoading(false);
                                    if (err == null)
                                    {
                                        _globalGuildsLeaderboard?.Clear();
                                        _globalGuildsLeaderboard = guildsLeaderboard.TopGuildsLeaderboardList;
                                        _leaderboardDiff.GetChangeForGuilds(global, _globalGuildsLeaderboard, leaderboardType);

                                        if (_globalGuildsLeaderboard != null && _globalGuildsLeaderboard.Count > 0)
                                        {
                                            RefreshView();
                                            count = _globalGuildsLeaderboard.Count;
                                        }
                                    }

                                    ToggleNoInfoMsg(count, global);
                                };

								if (_leaderboardType == LeaderboardType.RAINBOW_ROAD)
								{
									BELNEZA.Client.ClientManager.Instance.GuildService.GetGlobalGuildRainbowRoadLeaderboard(complete);
								}
								else
								{
									BELNEZA.Client.ClientManager.Instance.GuildService.GetGlobalGuildLeaderboard(complete);
								}

                                // Cleared when the request is sent rather than when it completes,
                                // so another SetMode before the reply takes the cached branch.
                                _shouldCallGetGuilds = false;
                            }
                            else
                            {
                                RefreshView();
                                ToggleNoInfoMsg(_globalGuildsLeaderboard.Count, global);
                            }
                        }
                        else
                        {
                            // As with local users, local guild rows are fetched only when the
                            // cache is null or empty.
                            if (_localGuildsLeaderboard == null || _localGuildsLeaderboard.Count <= 0)
                            {
                                ToggleLoading(true);
                                BELNEZA.Client.ClientManager.Instance.GuildService.GetLocalGuildLeaderboard((err, guildsleaderboard) =>
                                {
                                    ToggleLoading(false);
                                    if (err == null)
                                    {
                                        _localGuildsLeaderboard?.Clear();
                                        _localGuildsLeaderboard = guildsleaderboard.TopGuildsLeaderboardList;
                                        _leaderboardDiff.GetChangeForGuilds(global, _localGuildsLeaderboard, leaderboardType);

                                        if (_localGuildsLeaderboard != null && _localGuildsLeaderboard.Count > 0)
                                        {
                                            RefreshView();
                                            count = _localGuildsLeaderboard.Count;
                                        }
                                    }

                                    ToggleNoInfoMsg(count, global);
                                });
                            }
                            else
                            {
                                ToggleNoInfoMsg(_localGuildsLeaderboard.Count, global);
                            }
                        }
                        break;
                }
                case LeaderboardController.LeaderboardMode.UsersPreviousSeason:
                    {
                        if (global)
                        {
                            if (_previousSeasonLeaderboards == null || _previousSeasonLeaderboards.Count <= 0 || _shouldCallGetUsers)
                            {
                                ToggleLoading(true);

                                // Previous-season replies are not passed to _leaderboardDiff and
                                // set no user entry; the fixed slot stays hidden because the mode
                                // is not Users.
                                System.Action<BELNEZA.Client.ResponseError, BELNEZA.Client.Service.UserLeaderboardResponse> complete = (err, usersLeaderboard) =>
                                {
                                    ToggleLoading(false);
                                    if (err == null)
                                    {
                                        _previousSeasonLeaderboards?.Clear();
                                        _previousSeasonLeaderboards = usersLeaderboard.TopLeaderboardList;

                                        if (_previousSeasonLeaderboards != null && _previousSeasonLeaderboards.Count > 0)
                                        {
                                            RefreshView();
                                            count = _previousSeasonLeaderboards.Count;
                                        }
                                    }

                                    ToggleNoInfoMsg(count, global);
                                };

                                // RAINBOW_ROAD uses its own user leaderboard request here; other
                                // types request the previous season.
                                if (_leaderboardType == LeaderboardType.RAINBOW_ROAD)
                                {
                                    BELNEZA.Client.ClientManager.Instance.GuildService.GetGlobalUserRainbowRoadLeaderboard(complete);
                                }
                                else
                                {
                                    BELNEZA.Client.ClientManager.Instance.GuildService.GetGlobalPreviousSeasonUserLeaderboard(complete);
                                }

                                // Clearing this shared flag also stops the next global Users-mode
                                // call from refetching until the timer or a type change raises it
                                // again.
                                _shouldCallGetUsers = false;
                            }
                            else
                            {
                                RefreshView();
                                ToggleNoInfoMsg(_previousSeasonLeaderboards.Count, global);
                            }
                        }
                        else
                        {
                            // There is no local previous-season list: clearing the cache and
                            // reporting zero shows the local no-info text, and CellCount returns 0
                            // for this case.
                            _previousSeasonLeaderboards?.Clear();
                            ToggleNoInfoMsg(0, global);
                        }

                        break;
                    }
                default:
                {
                        // Other modes have no data source; the view is dirtied and CellCount
                        // yields no rows.
                        _ScrollView.SetDirty();
                        ToggleNoInfoMsg(0, global);
                        break;
                    }
            }
        }

        private void SetSeasonHeader()
        {
            // The header shows only in Users mode and only while the global user list has entries,
            // whatever _global is; in every other case it is hidden.
            if (_currentMode == LeaderboardController.LeaderboardMode.Users && _globalUserLeaderboards != null && _globalUserLeaderboards.Count > 0)
            {
                if (_SeasonHeader != null)
                {
                    _SeasonHeader.gameObject.SetActive(true);
                    _SeasonHeader.Init(_top3PreviousSeason, OnClickPreviousLeaderboard);
                }

            }
            else
            {
                if (_SeasonHeader != null)
                {
                    _SeasonHeader.gameObject.SetActive(false);
                }
            }
        }
        #endregion

        #region Private Methods.

        /// <summary>
        /// Hides the no info group and shows the loading (And vice-versa)
        /// </summary>
        private void ToggleLoading(bool on)
        {
            // Hides the fixed slot whether loading turns on or off; ToggleNoInfoMsg brings it back
            // once a row count is known.
            SetFixedSlotInfo(false);
            if (_NoLeaderboardInfoMsg != null)
            {
                if (_NoLeaderboardInfoText != null)
                {
                    // Resets the text to the loading text even when turning off, so the group
                    // shows loading the next time unless ToggleNoInfoMsg replaces the text.
                    _NoLeaderboardInfoText.text = _loadingMsg;
                }

                _NoLeaderboardInfoMsg.SetActive(on);
            }
        }

        /// <summary>
        /// Hides the loading and shows the no info group if it has no items to show (And vice-versa)
        /// </summary>
        private void ToggleNoInfoMsg(int count, bool global)
        {
            // Passing count > 0 lets SetFixedSlotInfo show the user's entry only when rows exist.
            SetFixedSlotInfo((count > 0) ? true : false);
            if (_NoLeaderboardInfoMsg != null)
            {
                // Zero or negative counts show the group with the scope's no-info text; a positive
                // count hides the group.
                if (count <= 0)
                {
                    _NoLeaderboardInfoMsg.SetActive(true);

                    if (_NoLeaderboardInfoText != null)
                    {
                        if (global)
                        {
                            _NoLeaderboardInfoText.text = _noGlobalMsg;
                        }
                        else
                        {
                            _NoLeaderboardInfoText.text = _noLocalMsg;
                        }
                    }
                }
                else
                {
                    _NoLeaderboardInfoMsg.SetActive(false);
                }
            }
        }

        /// <summary>
        /// Redraws the scrollview.
        /// </summary>
        private void RefreshView()
        {
            // Updates the header and fixed slot before dirtying the ScrollView, then jumps the
            // list back to its first row.
            SetSeasonHeader();
            SetFixedSlotInfo();
            _ScrollView.SetDirty();
            _ScrollView.ScrollToIndex(0, true);
        }

        /// <summary>
        /// Flags the leaderboards to be requested from the server again every N seconds.
        /// </summary>
        private IEnumerator TimerRoutine()
        {
            // Counts ticks since the coroutine started. The float modulo is zero on exact
            // multiples of _callFrequencySeconds: at tick 60, 60 % 60 = 0.
            int secondsPassed = 0;
            while (true)
            {
                yield return _oneSecond;

                secondsPassed++;

                if (secondsPassed % _callFrequencySeconds == 0)
                {
                    // Only raises the flags; the requests themselves happen on the next SetMode
                    // call.
                    _shouldCallGetUsers = true;
                    _shouldCallGetGuilds = true;
                }
            }
        }
        #endregion

        #region Scrollview methods
        /// <summary>
        /// Must agree with the lists SetCell indexes into; a null list counts as zero rows.
        /// </summary>
        public int CellCount()
        {
            if (_global)
            {
                switch (_currentMode)
                {
                    case LeaderboardController.LeaderboardMode.Users:
                        return _globalUserLeaderboards == null ? 0 : _globalUserLeaderboards.Count;
                    case LeaderboardController.LeaderboardMode.Guilds:
                        return _globalGuildsLeaderboard == null ? 0 : _globalGuildsLeaderboard.Count;
                    case LeaderboardController.LeaderboardMode.UsersPreviousSeason:
                        // Adds one row for the header cell at index 0. For example, 10 entries
                        // give 11 cells, and a null list still gives the header alone.
                        return _previousSeasonLeaderboards == null ? 1 : _previousSeasonLeaderboards.Count + 1;
                    default:
                            return 0;
                }
            }
            else
            {
                // Local scope has no previous-season rows, so that mode falls to the default of 0.
                switch (_currentMode)
                {
                    case LeaderboardController.LeaderboardMode.Users:
                        return _localUserLeaderboards == null ? 0 : _localUserLeaderboards.Count;
                    case LeaderboardController.LeaderboardMode.Guilds:
                        return _localGuildsLeaderboard == null ? 0 : _localGuildsLeaderboard.Count;
                    default:
                        return 0;
                }
            }
        }

        public string GetCellPath(int index)
        {
            return GetCellPathForMode(index);
        }

        public void SetCell(int index, ScrollViewCell cell)
        {
            // The ScrollView calls this for indices below CellCount; the current mode picks the
            // filler.
            switch (_currentMode)
            {
                case LeaderboardController.LeaderboardMode.Users:
                    {
                        SetCellForUsersMode(index, cell);
                        break;
                    }
                case LeaderboardController.LeaderboardMode.Guilds:
                    {
                        SetCellForGuildsMode(index, cell);
                        break;
                    }
                case LeaderboardController.LeaderboardMode.UsersPreviousSeason:
                {
                    SetCellForPreviousSeasonMode(index, cell);
                    break;
                }
                default:
                    {
                        // Any other mode goes to an empty handler, so those cells keep whatever
                        // the prefab shows.
                        SetCellForFriendsMode(index, cell);
                        break;
                    }
            }
        }

        private string GetCellPathForMode(int index)
        {
            // In previous-season mode index 0 gets the header prefab and the rest get player
            // cells, matching the offset in SetCellForPreviousSeasonMode; any other mode gets the
            // guild cell prefab.
            switch (_currentMode)
            {
                case LeaderboardController.LeaderboardMode.Users:
                    return "Hail/Leaderboards/LeaderboardPlayerCell";
                case LeaderboardController.LeaderboardMode.Guilds:
                    return "Hail/Leaderboards/LeaderboardGuildCell";
                case LeaderboardController.LeaderboardMode.UsersPreviousSeason:
                    if (index == 0)
                    {
                        return "Hail/Leaderboards/LeaderboardPreviousSeasonHeader";
                    }
                    return "Hail/Leaderboards/LeaderboardPlayerCell";
                default:
                    return "Hail/Leaderboards/LeaderboardGuildCell";
            }
        }

        private void SetCellForUsersMode(int index, ScrollViewCell cell)
        {
            if (_global)
            {
                // The index is taken to be below the list's Count because CellCount came from the
                // same list; the guard only skips null or empty lists.
                if (_globalUserLeaderboards != null && _globalUserLeaderboards.Count > 0)
                {
                    var UserCell = cell.GetComponent<LeaderboardPlayerCell>();
                    // Current-season rows pass false, while previous-season rows pass true to the
                    // same Init.
                    UserCell.Init(_globalUserLeaderboards[index], false);
                }
            }
            else
            {
                if (_localUserLeaderboards != null && _localUserLeaderboards.Count > 0)
                {
                    var UserCell = cell.GetComponent<LeaderboardPlayerCell>();
                    UserCell.Init(_localUserLeaderboards[index], false);
                }
            }
        }

        private void SetCellForGuildsMode(int index, ScrollViewCell cell)
        {
            if (_global)
            {
                // Same pattern as users: index bounds come from CellCount, and the guard only
                // skips null or empty lists.
                if(_globalGuildsLeaderboard != null && _globalGuildsLeaderboard.Count > 0)
                {
                    var GuildCell = cell.GetComponent<LeaderboardGuildCell>();
                    GuildCell.Init(_globalGuildsLeaderboard[index], false);
                }
            }
            else
            {
                if (_localGuildsLeaderboard != null && _localGuildsLeaderboard.Count > 0)
                {
                    var GuildCell = cell.GetComponent<LeaderboardGuildCell>();
                    GuildCell.Init(_localGuildsLeaderboard[index], false);
                }
            }
        }

        private void SetCellForFriendsMode(int index, ScrollViewCell cell)
        {

        }

        private void SetCellForPreviousSeasonMode(int index, ScrollViewCell cell)
        {
            // Index 0 is the header prefab and needs no data.
            if (index == 0)
            {
                return;
            }

            if (_previousSeasonLeaderboards != null && _previousSeasonLeaderboards.Count > 0)
            {
                var cellController = cell.GetComponent<LeaderboardPlayerCell>();
                // Rows are shifted by one for the header: cell index 3 shows the entry at list
                // index 2.
                cellController.Init(_previousSeasonLeaderboards[index - 1], true);
            }
        }

        #endregion
    }
}
