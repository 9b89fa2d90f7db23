/*
 * Shows the player's progress in the current tournament: name, icons, win and loss pips, prize
 * amounts, the end timer and a low-connectivity indicator. Awake caches the tournament and its
 * schedule config from TournamentManager. OnEnable registers listeners and refreshes the timer,
 * then Start builds the view through SetUpInfo. When the menu is entered straight after a
 * tournament match, Start shows the counts from before that match and SetUpInfo stores a results
 * animation in _resultsAnimation. A caller runs it through PlayResultsAnimation, which then offers
 * any claimable one-time reward in a tooltip. OnDisable undoes the registrations and removes a
 * tooltip or dimmer still on screen.
 */
using DebugLib;
using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Events;
using BELNEZA.Keystone;
using UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;

namespace Hail.UI
{
    public class TournamentInfoController : UIMonoBehaviour
    {

        private const string ANIM_NEXT_WIN = "TournamentsNextWinUpdate";
        private const string ANIM_TOASTER_INTRO = "TournamentsShowToastr";

        [SerializeField] private TextMeshProUGUI _TournamentName;
        [SerializeField] private TimerWidgetController _TournamentTimer;
        [SerializeField] private Image _Icon;
        [SerializeField] private Image _BgIcon;

        [Header("Wins")]
        [SerializeField] private Animation _WinsAnim;
        [SerializeField] private UIAnimEventController _WinsAnimController;
        [SerializeField] private TextMeshProUGUI _Wins;
        [SerializeField] private TextMeshProUGUI _ProgressText;
        [SerializeField] private TextMeshProUGUI _CurrentCurrency;
        [SerializeField] private TextMeshProUGUI _CurrentCards;
        [SerializeField] private Animation _NextWinAnim;
        [SerializeField] private TextMeshProUGUI _NextCurrency;
        [SerializeField] private TextMeshProUGUI _NextCards;
        [SerializeField] private Transform _ProgressContainer;
        [SerializeField] private Transform _OneTimeContainer;
        [SerializeField] private Transform _LossContainer;

        [Header("Prizes")]
        [SerializeField] private GameObject _CurrentGroup;
        [SerializeField] private GameObject _NextGroup;
        [SerializeField] private GameObject _PrizeGroup;
        [SerializeField] private TextMeshProUGUI _PrizeCurrency;
        [SerializeField] private TextMeshProUGUI _PrizeCards;

        [Header("Buttons")]
        [SerializeField] private Animation _ButtonGroupAnim;
        [SerializeField] private ButtonBaseController _BattleButton;
        [SerializeField] private ButtonBaseController _ClaimButton;

        [SerializeField] private GameObject _LowConnectivityIndicator;
        [SerializeField] private Image _LowConnectivityImage;

        /// <summary>
        /// Created once per view in SetUpInfo and indexed by win count minus one. The one-time pips
        /// copy their positions from these.
        /// </summary>
        private List<ProgressPipController> _progressPips = new List<ProgressPipController>();
        private List<OneTimeRewardPip> _oneTimePips = new List<OneTimeRewardPip>();
        private List<TournamentLossPipController> _lossPips = new List<TournamentLossPipController>();
        /// <summary>
        /// Set in Awake and read by almost every method; if Awake found no tournament it stays null
        /// and SetUpInfo draws nothing.
        /// </summary>
        private global::BELNEZA.Client.Model.Tournament _tournament;
        /// <summary>
        /// Supplies EndTime; when null, IsTournamentActive reports false and the timer shows the
        /// ended text.
        /// </summary>
        private BELNEZA.Client.Model.TournamentConfig _tournamentConfig;
        private bool _fadeComplete;
        /// <summary>
        /// Built by SetUpInfo only when a result needs animating, otherwise null. Its Action
        /// argument runs when the animation ends.
        /// </summary>
        private Action<Action> _resultsAnimation;
        /// <summary>
        /// Kept so OnDisable can close a one-time reward tooltip that is still open.
        /// </summary>
        private GlobalTooltipController _oneTimeRewardTooltip;
        private GameObject _oneTimeRewardDimmer;

        #region Unity lifecycle

        /// <summary>
        /// Unity calls Awake before OnEnable and Start, so both fields are filled before anything
        /// reads them.
        /// </summary>
        private void Awake()
        {
            if (TournamentManager.Instance == null || TournamentManager.Instance.Tournament == null)
            {
                return;
            }
            
            _tournament = TournamentManager.Instance.Tournament;
            _tournamentConfig = TournamentManager.Instance.GetTournamentConfigForCurrentInstance();
        }

        private void Start()
        {
            HailMenuMode.Config config = GameModeManager.Instance.CurrentModeData as HailMenuMode.Config;
            // The stored counts already include the match just played. They are lowered by one
            // below, so the screen first shows the earlier state and the animation then moves it
            // forward.
            int wins = _tournament.Wins;
            int losses = _tournament.Losses;
            bool animateWin = false;
            bool animateLoss = false;
            // Only a menu entered with a tournament match response counts as coming back from a
            // match.
            if (config != null && config.MatchResponse != null && config.MatchResponse.IsTournament)
            {
                // Example: after a win that brings Wins to 3, wins becomes 2, so two pips start
                // filled and pip index 2 fills during the animation. The wins > 0 and losses > 0
                // checks keep the counts from going negative.
                if (config.GameResults == HailGame.GameResults.PLAYER_WIN && wins > 0)
                {
                    wins--;
                    animateWin = true;
                }
                else if (config.GameResults == HailGame.GameResults.OPPONENT_WIN && losses > 0)
                {
                    losses--;
                    animateLoss = true;
                }

                // resetting match response so that animation wont play on each start
                config.MatchResponse = null;
            }

            // When the match just played finished the tournament, Claim stays hidden and Battle
            // stays visible but disabled until the animation shows the claim buttons.
            if (_tournament.Completed)
            {
                if (animateWin || animateLoss)
                {
                    if (_ClaimButton != null)
                    {
                        _ClaimButton.gameObject.SetActive(false);
                        _ClaimButton.Interactable = false;
                    }
                    if (_BattleButton != null)
                    {
                        _BattleButton.gameObject.SetActive(true);
                        _BattleButton.Interactable = false;
                    }
                }
            }

            SetUpInfo(wins, losses, animateWin, animateLoss);
            // Applies the current speed status straight away; after that, only changes reported
            // through the event registered in OnEnable update the indicator.
            OnConnectionSpeedChange(ClientManager.Instance.SpeedStatus);
        }

        private void OnEnable()
        {
            // Pairs with the unregistering in OnDisable so a disabled view receives no events.
            GameEventsManager.Instance.RegisterListener("ON_HAIL_MENU_FADE_IN_COMPLETE", CompleteFadeIn);
            ClientManager.Instance.OnConnectionSpeedStatusChange += OnConnectionSpeedChange;

            // Deadlines passed while the view was disabled are handled here, because no timer
            // callback ran for them.
            if (!IsTournamentActive())
            {
                OnTournamentExpired();
            }
            RefreshTimer();
        }

        /// <summary>
        /// NORMAL hides the indicator. Any other status shows it, and CRITICAL or SLOW pick between
        /// two wifi sprites; another status keeps whatever sprite the image already has.
        /// </summary>
        private void OnConnectionSpeedChange(ClientManager.SpeedConnectionStatus status)
        {
            if (_LowConnectivityIndicator == null)
            {
                return;
            }
            if (status == ClientManager.SpeedConnectionStatus.NORMAL)
            {
                _LowConnectivityIndicator.SafeSetActive(false);
            } 
            else
            {
                _LowConnectivityIndicator.SafeSetActive(true);
                if (status == ClientManager.SpeedConnectionStatus.CRITICAL)
                {
                    _LowConnectivityImage.sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_wifi_1");
                }
                if (status == ClientManager.SpeedConnectionStatus.SLOW)
                {
                    _LowConnectivityImage.sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", "icon_wifi_2");
                }
            }
        }

        private void OnDisable()
        {
            GameEventsManager.Instance.UnregisterListener("ON_HAIL_MENU_FADE_IN_COMPLETE", CompleteFadeIn);
            if (ClientManager.Instance != null)
            {
                ClientManager.Instance.OnConnectionSpeedStatusChange -= OnConnectionSpeedChange;
            }
            if (_oneTimeRewardTooltip != null)
            {
                GlobalTooltipController.CloseTooltip(_oneTimeRewardTooltip);
            }
            if (_oneTimeRewardDimmer != null)
            {
                WindowsManager.RemoveFromCanvas(_oneTimeRewardDimmer);
            }
        }

        #endregion

        /// <summary>
        /// wins and losses are the counts to display first, and may be one lower than the
        /// tournament's own counts; the animate flags say which result to play. Pips are added on
        /// each call and the lists are never cleared, so this runs once per view.
        /// </summary>
        private void SetUpInfo(int wins, int losses, bool animateWin, bool animateLoss)
        {
            if (_tournament == null)
            {
                return;
            }

            // Looks up the gamedata row for the tournament by its id. Names, icons, limits and
            // rewards are all taken from this row.
            global::BELNEZA.Client.Gamedata.TournamentData data = GamedataManager.Instance.Gamedata.TournamentData.FindByPK(_tournament.ActiveTournamentId);

            _TournamentName.text = LocalizationProvider.Localize(data.NameLocId);
            _Wins.text = wins.ToString();

            if (_Icon != null)
            {
                _Icon.sprite = UIPrefabsManager.LoadSprite(String.Format("Hail/CommonIcons/Tournaments/{0}", data.Icon));
            }

            if (_BgIcon != null)
            {
                if (!string.IsNullOrEmpty(data.BackgroundIcon))
                {
                    _BgIcon.sprite = HailSpriteManager.Instance.GetSprite(data.BackgroundIcon);
                    _BgIcon.gameObject.SetActive(true);
                }
                else
                {
                    _BgIcon.gameObject.SetActive(false);
                }
            }

            // create lose pips
            for (int i = 0; i < data.MaxLosses; i++)
            {
                TournamentLossPipController pip = UIPrefabsManager.Load<TournamentLossPipController>("Hail/10.0_Tournament/LossPip", permanentLoad: false);
                pip.transform.SetParent(_LossContainer, false);
                pip.ToggleIcon(i < losses);
                _lossPips.Add(pip);
            }

            // The localized format gets the displayed wins and the maximum, so during a win
            // animation it shows the pre-match count until the fill finishes.
            _ProgressText.text = string.Format(LocalizationProvider.Localize("ID_TOURNAMENT_PROGRESS"), wins, data.MaxWins);

            // create pips
            for (int i = 0; i < data.MaxWins; i++)
            {
                ProgressPipController pip = UIPrefabsManager.Load<ProgressPipController>("Hail/10.0_Tournament/ProgressPip", permanentLoad: false);
                pip.transform.SetParent(_ProgressContainer, false);
                pip.ToggleBar(i < wins);
                _progressPips.Add(pip);
            }

            // Runs as a coroutine so the one-time pips are created a frame after the progress pips
            // they copy positions from.
            StartCoroutine(SetupOneTimeRewardPips());

            RefreshTimer();
            SetUpCurrentPrize();
            SetUpNextPrize();
            
            // The closure captures data and the animate flags so it can run later from
            // PlayResultsAnimation. It reads _tournament.Wins and _tournament.Losses, which still
            // hold the post-match counts.
            if (animateWin || animateLoss)
            {
                _resultsAnimation = (Action callback) =>
                {
                    if (animateWin)
                    {
                        // The invisible loading view blocks input during the animation. Every
                        // branch hides it once the animation ends.
                        WindowsManager.ShowLoading(LoadingViewType.INVISIBLE);

                        // Immediately set text and sprite so if player returns to this screen later, correct data is shown
                        _NextWinAnim.SampleAtTime(ANIM_NEXT_WIN, 0);

                        // The Wins animation sends an event named ChangeText; at that point the
                        // label switches from the lowered count to the real count.
                        _WinsAnimController.RegisterCallback((string animEvent) =>
                        {
                            if (animEvent.Equals("ChangeText"))
                            {
                                _Wins.text = _tournament.Wins.ToString();
                            }
                        });

                        _WinsAnim.Play();
                        // A completed tournament has no next win, so the next-win animation is
                        // skipped; SetUpNextPrize has already cleared its texts.
                        if (!_tournament.Completed)
                        {
                            _NextWinAnim.Play(ANIM_NEXT_WIN);
                        }

                        // Wins minus one is the pip for the match just won, the first pip Start
                        // left empty.
                        _progressPips[_tournament.Wins - 1].PlayFill(() =>
                        {
                            _ProgressText.text = string.Format(LocalizationProvider.Localize("ID_TOURNAMENT_PROGRESS"), _tournament.Wins, data.MaxWins);

                            // Show claim animation on battle + claim container
                            if (_tournament.Completed)
                            {
                                if (_ButtonGroupAnim != null)
                                {
                                    // The toaster intro shows the claim buttons. Claim is only
                                    // made interactable when it ends, and Claim was hidden and
                                    // disabled in Start.
                                    StartCoroutine(_ButtonGroupAnim.PlayWithCallback(ANIM_TOASTER_INTRO, () =>
                                    {
                                        if (_ClaimButton != null)
                                        {
                                            _ClaimButton.Interactable = true;
                                        }

                                        if (callback != null)
                                        {
                                            callback();
                                        }

                                        WindowsManager.HideLoading(LoadingViewType.INVISIBLE);
                                    }));
                                }
                                else
                                {
                                    if (callback != null)
                                    {
                                        callback();
                                    }

                                    WindowsManager.HideLoading(LoadingViewType.INVISIBLE);
                                }
                            }
                            else
                            {
                                if (callback != null)
                                {
                                    callback();
                                }
                                
                                WindowsManager.HideLoading(LoadingViewType.INVISIBLE);
                            }
                        });
                    }
                    else if (animateLoss)
                    {
                        WindowsManager.ShowLoading(LoadingViewType.INVISIBLE);

                        // Losses minus one is the pip for the match just lost; example: Losses 2
                        // plays pip 1. This branch starts no other animation, so the callback and
                        // HideLoading below run straight away when the tournament is not
                        // completed.
                        _lossPips[_tournament.Losses - 1].PlayLoss();

                        if (_tournament.Completed)
                        {
                            if (_ButtonGroupAnim != null)
                            {
                                StartCoroutine(_ButtonGroupAnim.PlayWithCallback(ANIM_TOASTER_INTRO, () =>
                                {
                                    if (_ClaimButton != null)
                                    {
                                        _ClaimButton.Interactable = true;
                                    }

                                    if (callback != null)
                                    {
                                        callback();
                                    }

                                    WindowsManager.HideLoading(LoadingViewType.INVISIBLE);
                                }));
                            }
                            else
                            {
                                if (callback != null)
                                {
                                    callback();
                                }

                                WindowsManager.HideLoading(LoadingViewType.INVISIBLE);
                            }
                        }
                        else
                        {
                            if (callback != null)
                            {
                                callback();
                            }
                            
                            WindowsManager.HideLoading(LoadingViewType.INVISIBLE);
                        }
                    }
                };
            }
            else
            {
                // No result to animate, so the one-time reward check runs at once with an empty
                // callback.
                _resultsAnimation = null;
                ShowOneTimeRewards(() => { });
            }
        }
        
        /// <summary>
        /// Adds a reward pip on top of each progress pip whose win count, i + 1, has a one-time
        /// reward. Each copies that pip's size and world position and keeps its zero-based index in
        /// Index.
        /// </summary>
        private void CreateOneTimeRewardPips()
        {
            // Spawn one time pips
            for (int i = 0; i < _progressPips.Count; i++)
            {
                if (HasOneTimeRewardAtWins(i + 1))
                {
                    OneTimeRewardPip pip = UIPrefabsManager.Load<OneTimeRewardPip>("Hail/10.0_Tournament/OneTimeRewardPip", permanentLoad: false);
                    pip.transform.SetParent(_OneTimeContainer, false);
                    pip.Index = i;

                    RectTransform pipRect = _progressPips[i].transform as RectTransform;
                    RectTransform t = pip.transform as RectTransform;
                    t.sizeDelta = pipRect.sizeDelta;
                    pip.transform.position = _progressPips[i].transform.position;
                    pip.SetReward(GetOneTimeRewardAtWins(i + 1));
                    _oneTimePips.Add(pip);
                }
            }
        }

        /// <summary>
        /// The one-frame wait lets the progress pips from SetUpInfo go through a frame before their
        /// positions are read. The count check stops a second call from creating duplicates.
        /// </summary>
        private IEnumerator SetupOneTimeRewardPips()
        {
            yield return null;

            if (_oneTimePips.Count <= 0)
            {
                CreateOneTimeRewardPips();
            }

            UpdateOneTimeRewards();
        }

        /// <summary>
        /// A reward that can still be claimed is shown as Claimable only on the pip that matches
        /// the current win count, and as Idle elsewhere. Claimed rewards show filled up to the
        /// current wins and unfilled beyond. Example: rewards at 2 and 5, Wins 2, stored claim 2
        /// gives pip 2 ClaimedFill and pip 5 Idle.
        /// </summary>
        private void UpdateOneTimeRewards()
        {
            // Refresh state of onetime reward pips
            for (int i = 0; i < _oneTimePips.Count; i++)
            {
                if (HasClaimableOneTimeRewardAtWins(_oneTimePips[i].Index + 1))
                {
                    if (_oneTimePips[i].Index + 1 == _tournament.Wins)
                    {
                        // Only attempt to show on current wins
                        _oneTimePips[i].SetState(OneTimeRewardPip.State.Claimable);
                    }
                    else
                    {
                        _oneTimePips[i].SetState(OneTimeRewardPip.State.Idle);
                    }
                }
                else
                {
                    if (_oneTimePips[i].Index + 1 <= _tournament.Wins)
                    {
                        _oneTimePips[i].SetState(OneTimeRewardPip.State.ClaimedFill);
                    }
                    else
                    {
                        _oneTimePips[i].SetState(OneTimeRewardPip.State.ClaimedNoFill);
                    }
                }
            }
        }

        /// <summary>
        /// Called from outside once Start has run. Without a stored animation it goes straight to
        /// the one-time reward step.
        /// </summary>
        public void PlayResultsAnimation(Action onComplete)
        {
            if (_resultsAnimation != null)
            {
                _resultsAnimation(() =>
                {
                    ShowOneTimeRewards(onComplete);
                });
            }
            else
            {
                ShowOneTimeRewards(onComplete);
            }
        }

        /// <summary>
        /// A win count has a reward only if it appears in OneTimeRewardsAtWins and its position
        /// also exists in OneTimeRewardsProduct. Entries past the end of the product list are
        /// ignored.
        /// </summary>
        private bool HasOneTimeRewardAtWins(int wins)
        {
            global::BELNEZA.Client.Gamedata.TournamentData tournamentData = _tournament.GetData();
            int rewardIndex = tournamentData.OneTimeRewardsAtWins.IndexOf(wins);
            bool hasOneTimeReward = rewardIndex >= 0 && rewardIndex < tournamentData.OneTimeRewardsProduct.Count;
            if (hasOneTimeReward)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// WinsClaimed is keyed by tournament instance and holds the win count claimed last. A
        /// reward counts as claimable when nothing is stored for this instance or the stored count
        /// is lower than wins. Example: stored 2 makes win 2 not claimable and win 5 claimable.
        /// </summary>
        private bool HasClaimableOneTimeRewardAtWins(int wins)
        {
            if (HasOneTimeRewardAtWins(wins))
            {
                bool hasBeenClaimed = _tournament.WinsClaimed != null && _tournament.WinsClaimed.ContainsKey(_tournament.InstanceTournamentId);
                bool hasBeenClaimedBefore = hasBeenClaimed && _tournament.WinsClaimed[_tournament.InstanceTournamentId] < wins;

                if (!hasBeenClaimed || hasBeenClaimedBefore)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Returns the product for that win count, or an empty string when no reward matches, using
        /// the same index test as HasOneTimeRewardAtWins.
        /// </summary>
        private string GetOneTimeRewardAtWins(int wins)
        {
            if (HasOneTimeRewardAtWins(wins))
            {
                global::BELNEZA.Client.Gamedata.TournamentData tournamentData = _tournament.GetData();
                int rewardIndex = tournamentData.OneTimeRewardsAtWins.IndexOf(wins);
                return tournamentData.OneTimeRewardsProduct[rewardIndex];
            }

            return string.Empty;
        }

        /// <summary>
        /// A claimable reward at the current win count puts up a blocking dimmer on the dialogue
        /// layer. After half a second it opens the reward tooltip above that win's progress pip.
        /// onComplete is handed to the tooltip's OnComplete and runs when the tooltip invokes it.
        /// Otherwise onComplete runs at once.
        /// </summary>
        private IEnumerator ShowOneTimeRewardsRoutine(Action onComplete)
        {
            global::BELNEZA.Client.Gamedata.TournamentData tournamentData = _tournament.GetData();
            int rewardIndex = tournamentData.OneTimeRewardsAtWins.IndexOf(_tournament.Wins);

            // Show one time reward tooltip if necessary
            if (HasClaimableOneTimeRewardAtWins(_tournament.Wins))
            {
                _oneTimeRewardDimmer = UIPrefabsManager.Load("Hail/Loading/DimmerBlocker");
                WindowsManager.AddToCanvas(_oneTimeRewardDimmer, UILayer.DIALOGUE);

                yield return new WaitForSeconds(0.5f);

                TournamentOneTimeRewardTooltipController oneTimeController = UIPrefabsManager.Load<TournamentOneTimeRewardTooltipController>("Hail/10.0_Tournament/TournamentOneTimeRewardTooltip");
                _oneTimeRewardTooltip = oneTimeController.GetComponent<GlobalTooltipController>();
                GlobalTooltipController.ShowStaticTooltip(_oneTimeRewardTooltip, _progressPips[_tournament.Wins - 1].transform.position, UILayer.DIALOGUE);

                TournamentOneTimeRewardTooltipController.Config config = new TournamentOneTimeRewardTooltipController.Config();
                config.Wins = _tournament.Wins;
                config.Product = tournamentData.OneTimeRewardsProduct[rewardIndex];
                config.Claimable = true;

                // Removes the tooltip and dimmer when the tooltip reports a claim, then redraws
                // the one-time pips so the claimed one changes state.
                config.OnClaim = () =>
                {
                    GlobalTooltipController.CloseTooltip(_oneTimeRewardTooltip);
                    WindowsManager.RemoveFromCanvas(_oneTimeRewardDimmer);

                    UpdateOneTimeRewards();
                };

                config.OnComplete = () =>
                {
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                };

                oneTimeController.Init(config);
            }
            else
            {
                if (onComplete != null)
                {
                    onComplete();
                }
            }
        }

        private void ShowOneTimeRewards(Action onComplete)
        {
            StartCoroutine(ShowOneTimeRewardsRoutine(onComplete));
        }

        /// <summary>
        /// A running tournament gets a countdown to EndTime. When it reaches zero the callback
        /// marks the tournament expired and calls RefreshTimer again, which then finds it inactive
        /// and shows the ended text.
        /// </summary>
        private void RefreshTimer()
        {
            if (_TournamentTimer != null)
            {
                if (_tournamentConfig != null)
                {
                    if (IsTournamentActive())
                    {
                        _TournamentTimer.Init(_tournamentConfig.EndTime, () =>
                        {
                            OnTournamentExpired();
                            RefreshTimer();
                        },
                        LocalizationProvider.Localize("ID_TOURNAMENT_TIMER_ENDS_IN_FORMAT"));
                    }
                    else
                    {
                        _TournamentTimer.TimeLabel.SetText(LocalizationProvider.Localize("ID_TOURNAMENT_MAIN_HAS_ENDED"));
                    }
                }
                else
                {
                    _TournamentTimer.TimeLabel.SetText(LocalizationProvider.Localize("ID_TOURNAMENT_MAIN_HAS_ENDED"));
                }
            }
        }

        /// <summary>
        /// Compares the schedule's EndTime with the client's UTC time in seconds; a missing config
        /// counts as not active.
        /// </summary>
        private bool IsTournamentActive()
        {
            double secondsSinceEpoch = ClientManager.Instance.GetUTCTime();

            if (_tournamentConfig != null)
            {
                return _tournamentConfig.EndTime > secondsSinceEpoch;
            }

            return false;
        }

        /// <summary>
        /// Setting Completed before broadcasting means the end-of-timer event goes out only once,
        /// even when OnEnable and the timer both reach this.
        /// </summary>
        private void OnTournamentExpired()
        {
            if (!_tournament.Completed)
            {
                _tournament.Completed = true;
                GameEventsManager.Instance.BroadcastMessage("ON_CURRENT_TOURNAMENT_TIMER_ENDED");
            }
        }

        /// <summary>
        /// Shows the chest for the current win count. Once the tournament is completed, the current
        /// and next groups are hidden and the same amounts go into the prize group. If any of the
        /// three groups is unassigned, the method returns after filling the current texts.
        /// </summary>
        private void SetUpCurrentPrize()
        {
            if (_CurrentCurrency == null || _CurrentCards == null)
            {
                return;
            }

            global::BELNEZA.Client.ChestData prizeData = TournamentManager.GetPrizeChestData(_tournament.GetData(), _tournament.Wins);
            if (prizeData == null)
            {
                return;
            }

            // Each text puts a TextMeshPro sprite tag from the "currency" sprite asset in front of
            // the amount.
            _CurrentCurrency.text = "<sprite=\"currency\" index=" + 0 + ">" + prizeData.SoftCurrency;
            _CurrentCards.text = "<sprite=\"currency\" index=" + 15 + ">" + prizeData.TotalCards;

            if (_tournament.Completed)
            {
                if (_CurrentGroup == null || _NextGroup == null || _PrizeGroup == null)
                {
                    return;
                }

                _CurrentGroup.SetActive(false);
                _NextGroup.SetActive(false);
                _PrizeGroup.SetActive(true);

                _PrizeCurrency.text = "<sprite=\"currency\" index=" + 0 + ">" + prizeData.SoftCurrency;
                _PrizeCards.text = "<sprite=\"currency\" index=" + 15 + ">" + prizeData.TotalCards;
            }
        }

        /// <summary>
        /// Shows the chest one win ahead. A completed tournament has no next win, so the texts are
        /// cleared and the next-win animation is reset to its first frame.
        /// </summary>
        private void SetUpNextPrize()
        {
            if (_NextCurrency == null || _NextCards == null)
            {
                return;
            }

            if (_tournament.Completed)
            {
                _NextCurrency.text = string.Empty;
                _NextCards.text = string.Empty;
                _NextWinAnim.SampleAtTime(ANIM_NEXT_WIN, 0);
                return;
            }

            global::BELNEZA.Client.ChestData prizeData = TournamentManager.GetPrizeChestData(_tournament.GetData(), _tournament.Wins + 1);
            if (prizeData == null)
            {
                return;
            }

            _NextCurrency.text = "<sprite=\"currency\" index=" + 0 + ">" + prizeData.SoftCurrency;
            _NextCards.text = "<sprite=\"currency\" index=" + 15 + ">" + prizeData.TotalCards;
        }

        private void CompleteFadeIn()
        {
            _fadeComplete = true;
        }
    }
}
