/*
 * Drives the battle HUD for replays. It forwards mana, loadout, ability-timer, trophy and intro
 * updates to one sub-HUD per side, and it listens to AI events to refresh a side's loadout or play
 * its special. The view controls wire the close, camera, play/pause and speed buttons. Pause and
 * speed both go through the global Time.timeScale, and _currentTimeScale remembers the chosen
 * speed while play is stopped so that resuming can restore it. Speed changes also swap a looping
 * speed sound, whose handle and pending stop cue are kept between calls. OnDestroy undoes the AI
 * event registration, the sound and the time scale.
 */
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using BELNEZA.Simulation;
using BELNEZA.Utilities;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class BattleReplayHudController : BattleHudController, IAIEventListener
    {
        [SerializeField]
        private BattleReplayPlayerHudController _PlayerHud;

        [SerializeField]
        private BattleReplayPlayerHudController _OpponentHud;

        [SerializeField]
        private BattleHudViewControls _ViewControls;

        /// <summary>
        /// Holds the speed picked in the view controls. It is kept apart from Time.timeScale
        /// because that is 0 while paused, and resuming copies this value back.
        /// </summary>
        private float _currentTimeScale = 1f;

        /// <summary>
        /// Holds the handle of the current speed loop sound, which is passed to StopFromId before
        /// any new speed sound starts.
        /// </summary>
        private int speedLoopId = -1;
        /// <summary>
        /// Holds the bank id of the stop cue for the current speed loop. It is empty when no cue is
        /// pending and is cleared once played, so each cue sounds once.
        /// </summary>
        private string speedStopId = string.Empty;

        protected override string ANIM_HUD_HIDDEN => "ScreenBattleHudReplayHidden";

        public override void Init(Setup setup)
        {
            base.Init(setup);

            // Paired with UnRegisterForAllEvents in OnDestroy; until then OnAIEvent receives every
            // AI event.
            AIEventManager.Instance.RegisterForAllEvents(this);

            if (_PlayerHud != null) {
                _PlayerHud.Init(HailGame.PlayerTags.PLAYER, setup.PlayerInfo, setup);
            }

            if (_OpponentHud != null) {
                _OpponentHud.Init(HailGame.PlayerTags.OPPONENT, setup.OpponentInfo, setup);
            }

            if (_ViewControls != null) {
                // All four buttons are live in a replay: toggling play goes to PauseGame and
                // changing speed goes to ChangeSpeed.
                _ViewControls.Init(BattleHudViewControls.ViewType.Replay, new BattleHudViewControls.Config {
                    OnClose = OnClickQuit,
                    OnChangeCamera = ChangeCamera,
                    OnTogglePlay = PauseGame,
                    OnChangeSpeed = ChangeSpeed
                });
            }

            // The quit prompt calls OnCloseMenu as it opens, which pauses play, and OnCloseQuit as
            // it closes, which resumes it; PauseGame takes "is playing", not "is paused".
            OnCloseMenu = () => PauseGame(false);
            OnCloseQuit = () => PauseGame(true);
        }

        public override void UpdateMana(BattleHudManaBarController.UpdateConfig config)
        {
            base.UpdateMana(config);

            // Any owner other than PLAYER is routed to the opponent's sub-HUD.
            if (config.owner == HailGame.PlayerTags.PLAYER) {
                if (_PlayerHud != null) {
                    _PlayerHud.UpdateMana(config);
                }
            } else {
                if (_OpponentHud != null) {
                    _OpponentHud.UpdateMana(config);
                }
            }
        }

        public override void UpdateLoadout()
        {
            base.UpdateLoadout();

            if (_PlayerHud != null) {
                _PlayerHud.UpdateLoadout();
            }

            if (_OpponentHud != null) {
                _OpponentHud.UpdateLoadout();
            }
        }

        public override void AddNextCardToLoadoutQueue(HailGame.PlayerTags owner, CardData card, float cooldownSeconds)
        {
            base.AddNextCardToLoadoutQueue(owner, card, cooldownSeconds);

            if (owner == HailGame.PlayerTags.PLAYER) {
                if (_PlayerHud != null) {
                    _PlayerHud.AddNextCardToLoadoutQueue(card, cooldownSeconds);
                }
            } else {
                if (_OpponentHud != null) {
                    _OpponentHud.AddNextCardToLoadoutQueue(card, cooldownSeconds);
                }
            }
        }

        private void ChangeCamera()
        {
            HailGame.Instance.ChangeReplayCam();
        }

        /// <summary>
        /// False freezes Time.timeScale at 0, and true restores the last chosen speed, for example
        /// 2 after the viewer picked 2x. Actor ticking is disabled and re-enabled together with the
        /// time scale.
        /// </summary>
        private void PauseGame(bool isPlaying)
        {
            if (!isPlaying) {
                Time.timeScale = 0f;
            } else {
                Time.timeScale = _currentTimeScale;
            }

            // This runs after the time scale is set because PlayAudioForSpeed reads
            // Time.timeScale. On pause it only stops the loop, and on resume it restarts the sound
            // for the stored speed.
            PlayAudioForSpeed(_currentTimeScale);

            ActorManager.Instance.IsTickingDisabled = !isPlaying;
        }

        /// <summary>
        /// While paused, only the stored speed changes and the pause holds. For example, pausing,
        /// picking 3 and then resuming runs at 3 through PauseGame.
        /// </summary>
        private void ChangeSpeed(float speed)
        {
            _currentTimeScale = speed;
            if (Time.timeScale != 0) {
                Time.timeScale = speed;
            }

            // When paused, this call stops any loop and returns without starting a new one, since
            // Time.timeScale is still 0.
            PlayAudioForSpeed(speed);
        }

        protected override void OnIntroSequenceComplete()
        {
            base.OnIntroSequenceComplete();

            if (_PlayerHud != null) {
                _PlayerHud.PlayLoadoutIntro();
            }

            if (_OpponentHud != null) {
                _OpponentHud.PlayLoadoutIntro();
            }
        }

        public override void DecreaseAbilityTimer(HailGame.PlayerTags player, int ticks)
        {
            base.DecreaseAbilityTimer(player, ticks);

            if (player == HailGame.PlayerTags.PLAYER)
            {
                if (_PlayerHud != null)
                {
                    _PlayerHud.DecreaseAbilityTimer(ticks);
                }
            }
            else
            {
                if (_OpponentHud != null)
                {
                    _OpponentHud.DecreaseAbilityTimer(ticks);
                }
            }
        }

        protected override void ToggleTrophies(bool enable)
        {
            if (_PlayerHud != null)
            {
                _PlayerHud.ToggleTrophies(enable);
            }

            if (_OpponentHud != null)
            {
                _OpponentHud.ToggleTrophies(enable);
            }
        }

        /// <summary>
        /// Always stops the previous loop and plays its pending stop cue first, so each new loop
        /// replaces the last. Nothing new starts while paused or at speed 1. Only speeds 2 and 3
        /// have sounds; any other value leaves the loop stopped.
        /// </summary>
        private void PlayAudioForSpeed(float speed)
        {
            AudioManager.Instance.StopFromId(speedLoopId);
            if (!string.IsNullOrEmpty(speedStopId)) {
                AudioManager.Instance.PlayFromAudioBank(speedStopId);
                speedStopId = string.Empty;
            }

            if (Time.timeScale == 0) {
                return;
            }

            if (speed != 1) {
                if (speed == 2) {
                    string intro = "ui_2x_start";
                    AudioManager.Instance.PlayFromAudioBank(intro);
                    // The loop's handle is kept so the next call can stop it, and the matching
                    // stop cue is queued for that moment.
                    speedLoopId = AudioManager.Instance.PlayFromAudioBank("ui_2x_loop");
                    speedStopId = "ui_2x_stop";
                }

                if (speed == 3) {
                    string intro = "ui_3x_start";
                    AudioManager.Instance.PlayFromAudioBank(intro);
                    speedLoopId = AudioManager.Instance.PlayFromAudioBank("ui_3x_loop");
                    speedStopId = "ui_3x_stop";
                }
            }
        }

        public override string GetEmoteLayerPath()
        {
            return "Hail/1.0_Battle/Emotes/EmotesLayer_Replay";
        }

        public void OnAIEvent(AIEvent e)
        {
            switch (e.EventType)
            {
                case AIEvent.AIEventTypes.CARD_USED:
                    // The explicit cast throws if Arg is some other type; a null Arg is skipped by
                    // the check below.
                    AIConfig_UseCard data = (AIConfig_UseCard) e.Arg;
                    if (data != null)
                    {
                        // Cards used by TeamGoodGuys refresh the player's loadout, and any other
                        // team refreshes the opponent's.
                        if (data.Team == AISystem.TeamGoodGuys)
                        {
                            if (_PlayerHud != null)
                            {
                                _PlayerHud.UpdateLoadout();
                            }
                        }
                        else
                        {
                            if (_OpponentHud != null)
                            {
                                _OpponentHud.UpdateLoadout();
                            }
                        }
                    }

                    break;

                case AIEvent.AIEventTypes.ACTIVATE_SPECIAL:
                    // Without an agent the side can't be worked out, so the event is dropped.
                    if (e.Agent == null)
                    {
                        break;
                    }

                    // The agent's slot is mapped to its team to pick which sub-HUD plays the
                    // special.
                    if (AISystem.SlotToTeam(e.Agent.Registers.Slot) == AISystem.TeamGoodGuys)
                    {
                        if (_PlayerHud != null)
                        {
                            _PlayerHud.ActivateSpecial();
                        }
                    }
                    else
                    {
                        if (_OpponentHud != null)
                        {
                            _OpponentHud.ActivateSpecial();
                        }
                    }

                    break;
            }
        }

        private void OnDestroy()
        {
            // Speed 0 matches no sound, so this only stops the running loop and plays its stop
            // cue. Afterwards the global time scale is reset so it isn't left paused or sped up
            // once this HUD is gone.
            PlayAudioForSpeed(0f);
            Time.timeScale = 1f;

            // Checked because the manager instance may already be gone during teardown.
            if (AIEventManager.Instance != null)
            {
                AIEventManager.Instance.UnRegisterForAllEvents(this);
            }
        }
    }
}
