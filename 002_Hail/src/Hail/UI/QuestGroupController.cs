/*
 * Drives a quest widget showing the active personal or guild quest, which is picked by
 * _IsGuildQuest. SetUpQuest is the hub. It fetches the quest, computes how far progress moved
 * since the last stored value, and chooses one of three states: claimed/cooldown with a timer,
 * claimable, or in progress. It stores that movement in _lastProgressDelta.
 * AnimateNewQuestProgress then spends it on flying icons and a progress bar fill. Game events,
 * claiming and timer expiry all loop back into SetUpQuest, so the setup always runs before the
 * animation that reads the delta.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Events;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.UI.UnityCanvas;
using BELNEZA.Tracking;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.UI.Extensions;

namespace Hail.UI
{
    public class QuestGroupController : UIMonoBehaviour
    {
        [SerializeField] private TextMeshProUGUI _QuestName;
        [SerializeField] private ProgressBarController _QuestProgress;
        [SerializeField] private UIImage _QuestIcon;
        [SerializeField] private TimerWidgetController _TimerController;

        [SerializeField] private Animation _Animation;
        [SerializeField] private Animation _ProgressIcon;
        [SerializeField] private bool _IsGuildQuest;
        [SerializeField] private GameObject _OpenState;
        [SerializeField] private UIImage _OpenQuestIcon;

        [SerializeField] private Transform _TooltipOrigin;
        
        private const string ANIM_GROUP_IDLE = "BtnStarChestGroupIdle";
        private const string ANIM_GROUP_READY = "BtnStarChestGroupOpen";
        private const string ANIM_GROUP_INCREASE = "BtnStarChestGroupIncrease";
        private const string ANIM_GROUP_COOLDOWN = "BtnStarChestGroupCooldown";

        private UserQuest _activeQuest;
        private int _lastProgressDelta;

        private OpenGlobalTooltipComponent _tooltipComponent;

        /// <summary>
        /// Cached once. Later code null-checks it because the component may be absent.
        /// </summary>
        private void Start()
        {
            _tooltipComponent = GetComponent<OpenGlobalTooltipComponent>();
        }

        /// <summary>
        /// Drops the sprite references held by both icons when the widget is destroyed.
        /// </summary>
        private void OnDestroy()
        {
            if (_QuestIcon != null)
                _QuestIcon.sprite = null;

            if (_OpenQuestIcon != null)
                _OpenQuestIcon.sprite = null;
        }

        /// <summary>
        /// Setup runs before the listeners are registered, so the widget is populated even if no
        /// event arrives. Guild-only events are registered only when _IsGuildQuest is set, and
        /// OnDisable removes them under the same condition, which keeps the pairs balanced.
        /// </summary>
        private void OnEnable()
        {        
            SetUpQuest();

            if (_IsGuildQuest)
            {
                GameEventsManager.Instance.RegisterListener("ON_GUILD_TAB_BECAME_ACTIVE", RefreshQuest);
                GameEventsManager.Instance.RegisterListener("ON_CURRENT_GUILD_UPDATED", SetUpQuest);
            }

            GameEventsManager.Instance.RegisterListener("QUEST_RECEIVED", RefreshQuest);
            GameEventsManager.Instance.RegisterListener("QUEST_UPDATED", SetUpAndRefreshQuest);
        }

        private void OnDisable()
        {        
            if (_IsGuildQuest)
            {
                GameEventsManager.Instance.UnregisterListener("ON_GUILD_TAB_BECAME_ACTIVE", RefreshQuest);
                GameEventsManager.Instance.UnregisterListener("ON_CURRENT_GUILD_UPDATED", SetUpQuest);
            }

            GameEventsManager.Instance.UnregisterListener("QUEST_RECEIVED", RefreshQuest);
            GameEventsManager.Instance.UnregisterListener("QUEST_UPDATED", SetUpAndRefreshQuest);
        }

        /// <summary>
        /// Returns true only when the object is active and there is pending progress. When inactive
        /// it starts nothing, because a coroutine cannot be started on an inactive object. In that
        /// case onComplete is never invoked.
        /// </summary>
        public bool AnimateNewQuestProgress(Action onComplete = null)
        {       
            bool hasNewProgress = false;

            if (gameObject.activeInHierarchy)
            {
                hasNewProgress = _lastProgressDelta > 0;

                StartCoroutine(AnimateNewQuestRoutine(onComplete));
            }

            return hasNewProgress;
        }

        public void UpdateNewQuestProgress()
        {
            SetUpQuest();
        }

        /// <summary>
        /// Waits every frame while any popup window is open, so the animation never plays
        /// underneath a popup.
        /// </summary>
        private IEnumerator AnimateNewQuestRoutine(Action onComplete)
        {
            while (WindowsManager.GetWindowCountForLayer(UILayer.POPUP) > 0)
            {
                yield return null;
            }

            if (_lastProgressDelta > 0)
            {
                // Copied before the lambdas capture it, because SetUpQuest later overwrites
                // _lastProgressDelta.
                int deltaToAdd = _lastProgressDelta;

                FlyingIconSpawnerController flyingIconSpawner = UIPrefabsManager.Load<FlyingIconSpawnerController>("Hail/0.0_Global/FlyingObjectSpawner");
                WindowsManager.AddToCanvas(flyingIconSpawner.gameObject, UILayer.SCREEN);

                float initialSpawnedDelay = 1;
                float flyInterval = 0.2f;

                AudioManager.Instance.PlayFromAudioBank("ui_star_fly");

                bool animStarted = false;
                // Starts as the delta but is replaced by the value SpawnObjects returns. The
                // lambda reads it only when the first icon lands, so it sees the returned count.
                int amountSpawned = deltaToAdd;
                                        
                // Runs once per icon that arrives. The bar animation starts only on the first
                // arrival and runs from Progress minus delta up to Progress over flyInterval times
                // the spawned count. For example, 5 icons give 0.2 × 5 = 1 second. The increase
                // animation plays on every arrival.
                Action onIconReachedTarget = () =>
                {
                    if (!animStarted)
                    {
                        _QuestProgress.AnimateWithText(_activeQuest.Progress - deltaToAdd,
                                                       _activeQuest.Progress,
                                                       _activeQuest.Total,
                                                       null,
                                                       flyInterval * amountSpawned);
                        animStarted = true;
                    }

                    PlayAnimation(ANIM_GROUP_INCREASE);
                };
                
                // After the last icon lands, restores idle, notifies the caller, removes the
                // spawner and re-runs setup. GetDeltaProgress now yields 0, so setup shows the
                // final count or the claimable state.
                Action onFlyingRoutineComplete = () =>
                {
                    if (_Animation != null)
                    {
                        _Animation.Stop();
                        PlayAnimation(ANIM_GROUP_IDLE);
                    }

                    if (onComplete != null)
                    {
                        onComplete();
                    }

                    WindowsManager.RemoveFromCanvas(flyingIconSpawner.gameObject);

                    SetUpQuest();
                };

                amountSpawned = flyingIconSpawner.SpawnObjects(deltaToAdd,
                                                               flyingIconSpawner.transform.position,
                                                               _ProgressIcon.transform.position, 
                                                               "Hail/CommonIcons/PVP/pf_icon_pvp_star_chest",
                                                               onObjectAnimationComplete: onIconReachedTarget,
                                                               onComplete: onFlyingRoutineComplete,
                                                               timeOverride: initialSpawnedDelay,
                                                               interval: flyInterval,
                                                               objectType: "_quest");
            }
            else
            {
                // With no pending delta, completes at once and re-runs setup.
                if (onComplete != null)
                {
                    onComplete();
                }


                SetUpQuest();
            }
        }

        /// <summary>
        /// Claims only a quest that is unclaimed, completed and has Progress at or above Total.
        /// Every other case is a silent no-op.
        /// </summary>
        public void ClaimQuest()
        {        
            if (_activeQuest == null || _activeQuest.Claimed || !_activeQuest.Completed || _activeQuest.Progress < _activeQuest.Total)
            {
                return;
            }

            WindowsManager.ShowLoading(LoadingViewType.SERVER);
            ClientManager.Instance.AchievementService.ClaimAchievement(_activeQuest.ID, _IsGuildQuest, (err, result) =>
            {
                // The loading view is hidden before the error check, so it closes on failure too.
                // On failure nothing else changes.
                WindowsManager.HideLoading(LoadingViewType.SERVER);

                if (err != null)
                    return;

                AchievementData activeQuestData = _activeQuest.GetQuestsData();

                List<IConsumable> rewards = new List<IConsumable>();
                // Prefers the drops returned by the server and falls back to the rewards listed in
                // the quest's static data when the response carries none.
                if (result != null && result.Rewards != null && result.Rewards.Drops != null)
                {
                    foreach (var production in result.Rewards.Drops)
                    {
                        rewards.Add(production);
                    }
                }
                else 
                {           
                    rewards = activeQuestData.Rewards;
                }

                List<TreasureRevealController.TreasureConfig> treasures = new List<TreasureRevealController.TreasureConfig>();

                for (int i = 0; i < rewards.Count; i++)
                {
                    TreasureRevealController.TreasureConfig treasureConfig = new TreasureRevealController.TreasureConfig(rewards[i]);

                    treasures.Add(treasureConfig);
                }

                TreasureRevealController.TreasureRevealConfig config = new TreasureRevealController.TreasureRevealConfig();
                config.Treasures = treasures;
                config.SortTreasures = true;

                // The chest id is the last underscore-separated segment of ProductReward. For
                // example, "a_b_c" gives "c", and a value with no underscore is used whole.
                string[] split = activeQuestData.ProductReward.Split('_');
                if (split != null && split.Length > 0)
                {
                    config.ChestId = split[split.Length - 1];
                }

                TreasureRevealController chestopeningWindow = WindowsManager.Open<TreasureRevealController>("Hail/2.0_MainHub/2.2.2_ChestOpening", UILayer.POPUP, false);
                chestopeningWindow.Init(config);

                // Guild quests re-run setup and then animate any new progress. Personal quests
                // only re-run setup.
                if (_IsGuildQuest)
                {
                    SetUpAndRefreshQuest();
                }
                else
                {
                    SetUpQuest();
                }
            });
        }

        /// <summary>
        /// This call has a side effect: it stores the current progress as the new baseline. A
        /// second call without a progress change therefore returns 0. For example, a stored 3 and a
        /// current 5 return 2, and an immediate repeat returns 0.
        /// </summary>
        private int GetDeltaProgress()
        {
            int deltaProgress = 0;

            if (_activeQuest != null)
            {            
                int lastProgress = QuestManager.GetLastQuestProgress(_activeQuest.ID);
                QuestManager.SetQuestProgress(_activeQuest.ID, _activeQuest.Progress);

                deltaProgress = _activeQuest.Progress - lastProgress;
            }

            return deltaProgress;
        }

        private void RefreshQuest()
        {
            AnimateNewQuestProgress();
        }

        /// <summary>
        /// The order matters. SetUpQuest computes _lastProgressDelta, and RefreshQuest then
        /// animates it.
        /// </summary>
        private void SetUpAndRefreshQuest()
        {
            SetUpQuest();
            RefreshQuest();
        }

        private void SetUpQuest()
        {
            _activeQuest = QuestManager.Instance.GetActiveQuest(_IsGuildQuest);

            // The claimed or cooldown state covers a missing quest, a claimed quest, or a guild
            // quest whose progress has reached Total but is not yet marked Completed.
            if (_activeQuest == null || _activeQuest.Claimed || _IsGuildQuest && !_activeQuest.Completed && _activeQuest.Progress.Equals(_activeQuest.Total))
            {
                SetClaimedState(_activeQuest);
                return;
            }
            else
            {
                int deltaProgress = GetDeltaProgress();

                if (_QuestProgress != null)
                    _QuestProgress.gameObject.SetActive(true);

                if (_TimerController != null)
                    _TimerController.gameObject.SetActive(false);

                if (_OpenState != null)
                    _OpenState.SetActive(false);

                if (_tooltipComponent != null)
                    _tooltipComponent.ToggleActive(true);

                AchievementData activeQuestData = _activeQuest.GetQuestsData();

                if (activeQuestData != null)
                {
                    if (_QuestName != null)
                        _QuestName.text = string.Format(LocalizationProvider.Localize(activeQuestData.Title), _activeQuest.Total);

                    if (_QuestIcon != null)
                        _QuestIcon.sprite = LoadChestSprite(activeQuestData.Icon);
                }

                if (_OpenQuestIcon != null)
                {
                    _OpenQuestIcon.sprite = _QuestIcon.sprite;
                }

                // While new progress is pending, the bar shows the old value, e.g. 3/10 when the
                // quest has moved from 3 to 5. The fly animation later fills it to the current
                // value.
                if (deltaProgress > 0)
                {
                    int lastProgress = _activeQuest.Progress - deltaProgress;

                    if (_QuestProgress != null)
                        _QuestProgress.Set((float)lastProgress / _activeQuest.Total, lastProgress + "/" + _activeQuest.Total);

                    PlayAnimation(ANIM_GROUP_IDLE);

                    _lastProgressDelta = 0;
                }
                else
                {
                    string counterText = _activeQuest.Progress + "/" + _activeQuest.Total;

                    // A full bar switches to the claimable state and replaces the counter text
                    // with the localized claim label.
                    if (_activeQuest.Progress >= _activeQuest.Total)
                    {
                        SetClaimableState(_activeQuest);

                        counterText = LocalizationProvider.Localize("ID_BUTTON_CLAIM");
                    }
                    else 
                    {
                        PlayAnimation(ANIM_GROUP_IDLE);
                    }

                    if (_QuestProgress != null)
                    {
                        // Stops any bar animation still running so that the static value set next
                        // is not overwritten.
                        _QuestProgress.StopAllCoroutines();
                        _QuestProgress.Set((float)_activeQuest.Progress / _activeQuest.Total, counterText);
                    }
                }

                // The pending delta consumed later by AnimateNewQuestProgress.
                _lastProgressDelta = deltaProgress;
            }
        }

        /// <summary>
        /// Shows the open state and the claim-ready animation, and disables the tooltip while the
        /// quest can be claimed.
        /// </summary>
        private void SetClaimableState(UserQuest activeQuest) 
        {
            PlayAnimation(ANIM_GROUP_READY);

            if (_OpenState != null)
            {
                _OpenState.SetActive(true);

                _QuestProgress.gameObject.SetActive(false);
                _TimerController.gameObject.SetActive(false);
            }

            if (_tooltipComponent != null)
                _tooltipComponent.ToggleActive(false);

            if (_OpenQuestIcon != null)
            {
                _OpenQuestIcon.sprite = _QuestIcon.sprite;
            }
        }

        /// <summary>
        /// Shows the cooldown view: the timer replaces the bar, a fixed off icon is shown, and the
        /// title reads as the next-quest label.
        /// </summary>
        private void SetClaimedState(UserQuest activeQuest) 
        {
            if (_QuestProgress != null)
                _QuestProgress.gameObject.SetActive(false);

            if (_TimerController != null)
                _TimerController.gameObject.SetActive(true);

            if (_OpenState != null)
            {
                _OpenState.SetActive(false);
            }

            if (_tooltipComponent != null)
                _tooltipComponent.ToggleActive(true);

            if (_QuestIcon != null)
                _QuestIcon.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/PVP/pf_icon_free_chest_off");

            if (_QuestName != null)
                _QuestName.text = LocalizationProvider.Localize("ID_GLOBAL_NEXT_QUEST_IN");

            PlayAnimation(ANIM_GROUP_COOLDOWN);

            long expireTime = QuestManager.Instance.GetExpireTime(_IsGuildQuest);

            // If the expiry time has already passed, no timer is started, so no refresh gets
            // scheduled from here.
            if (expireTime < ClientManager.Instance.GetUTCTime())
                return;

            // When the countdown ends, RefreshRoutine refetches quests, which leads back into
            // SetUpQuest.
            if (_TimerController != null)
                _TimerController.Init(expireTime, () => 
                {
                    StartCoroutine(RefreshRoutine());
                }, string.Empty);
        }

        /// <summary>
        /// Waits one second before asking the server for achievements. Setup re-runs only if the
        /// response contains at least one quest.
        /// </summary>
        private IEnumerator RefreshRoutine() 
        {
            yield return new WaitForSeconds(1);

            WindowsManager.ShowLoading(LoadingViewType.SERVER);
            ClientManager.Instance.AchievementService.GetAchievements(_IsGuildQuest, (err, response) => 
            {
                WindowsManager.HideLoading(LoadingViewType.SERVER);

                if(response != null && response.Quests != null && response.Quests.Count > 0)
                {
                    SetUpQuest();
                }
            });
        }

        /// <summary>
        /// Looks in the global sprite atlas first and falls back to a loose sprite under
        /// CommonIcons.
        /// </summary>
        private Sprite LoadChestSprite(string iconName)
        {
            Sprite s = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", iconName);
            if (s == null)
            {
                s = UIPrefabsManager.LoadSprite("Hail/CommonIcons/" + iconName);
            }

            return s;
        }

        private void PlayAnimation(string animToPlay)
        {
            if (_Animation != null)
            {
                _Animation.Play(animToPlay);
            }
        }

        // Button Events

        public void OnClickReward() 
        {
            if (_activeQuest == null)
                return;

            AchievementData activeQuestData = _activeQuest.GetQuestsData();

            int playerLeague = 0;
            if (ServiceLocator.Get<IUserStatProvider>() != null && ServiceLocator.Get<IUserStatProvider>().UserStat != null)
            {
                playerLeague = (int)ServiceLocator.Get<IUserStatProvider>().UserStat.League;
            }
            string chestProductId = activeQuestData.ProductReward + "_" + playerLeague;

            // Anchors the tooltip at _TooltipOrigin when it is set, otherwise at this widget.
            Vector3 spawnPosition = _TooltipOrigin != null ? _TooltipOrigin.position : transform.position;

            GuildChestTooltipController rewardTooltip = UIPrefabsManager.Load<GuildChestTooltipController>("Hail/Tooltips/GuildQuestRewardTooltip");
            rewardTooltip.Init(chestProductId, GetRewardChestData(chestProductId), activeQuestData.GuildXp);
            GlobalTooltipController.ShowTooltip(rewardTooltip, spawnPosition, UILayer.DIALOGUE);
        }

        /// <summary>
        /// Returns null when no product exists for the id. The tooltip then receives null chest
        /// data.
        /// </summary>
        private ChestData GetRewardChestData(string chestId)
        {
            IStoreProductViewsProvider store = ServiceLocator.Get<IStoreProductViewsProvider>();
            BELNEZA.Client.Model.Product p = ProductsManager.Instance.GetProductById(chestId);
            if (p != null)
            {
                ChestData cd = ChestData.GetChestDataForProduct(p);
                return cd;
            }

            return null;
        }
    }
}
