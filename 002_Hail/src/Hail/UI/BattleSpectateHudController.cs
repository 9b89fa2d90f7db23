/*
 * Drives the battle HUD while spectating a live match. It forwards mana, loadout, ability-timer,
 * trophy and intro updates to one sub-HUD per side, and it turns AI card and special events into
 * card reveals on that side's tray. The view controls offer only close and camera change.
 * Spectators can cheer for either side: a cheer sends the team's slot through the spectate service
 * and starts a shared cooldown that hides the other button and blocks both until it ends. Init
 * registers for AI events, and OnDestroy removes that registration and resets the time scale.
 */
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using BELNEZA.Simulation;
using BELNEZA.Utilities;
using UnityEngine;

namespace Hail.UI
{
    public class BattleSpectateHudController : BattleHudController, IAIEventListener
    {
        [SerializeField]
        private BattleSpectatePlayerHudController _PlayerHud;

        [SerializeField]
        private BattleSpectatePlayerHudController _OpponentHud;

        [SerializeField]
        private BattleHudViewControls _ViewControls;

        [SerializeField]
        private Animation _CheerHomeAnim;

        [SerializeField]
        private Animation _CheerAwayAnim;

        /// <summary>
        /// Cheer cooldown in seconds; it stays 7 unless Init reads spectator_cheer_cooldown from
        /// gamedata.
        /// </summary>
        private int _cheerCooldown = 7;
        /// <summary>
        /// Stays false for the whole cooldown, and both cheer methods return early while it is
        /// false.
        /// </summary>
        private bool _canCheer = true;

        protected override string ANIM_HUD_HIDDEN => "ScreenBattleHudReplayHidden";

        private const string ANIM_CHEER_USE = "BtnBaseCheerUse";
        private const string ANIM_CHEER_SHOW = "BtnBaseCheerShow";
        private const string ANIM_CHEER_HIDE = "BtnBaseCheerHide";

        public override void Init(Setup setup)
        {
            base.Init(setup);

            AIEventManager.Instance.RegisterForAllEvents(this);

            if (_PlayerHud != null)
            {
                // Each side also gets its ability card from setup, which its special slot uses for
                // cooldown and display.
                _PlayerHud.Init(HailGame.PlayerTags.PLAYER, setup.PlayerInfo, setup.PlayerAbilityCard, setup);
            }

            if (_OpponentHud != null)
            {
                _OpponentHud.Init(HailGame.PlayerTags.OPPONENT, setup.OpponentInfo, setup.OpponentAbilityCard, setup);
            }

            if (_ViewControls != null)
            {
                // Spectating can't pause or change speed, so those callbacks are null.
                _ViewControls.Init(BattleHudViewControls.ViewType.Replay, new BattleHudViewControls.Config
                {
                    OnClose = OnClickQuit,
                    OnChangeCamera = ChangeCamera,
                    OnTogglePlay = null,
                    OnChangeSpeed = null
                });
            }

            if (GamedataManager.Instance != null)
            {
                var constants = GamedataManager.Instance.Gamedata.Constants;
                // Read only when a GamedataManager exists; otherwise the field keeps its initial
                // 7.
                _cheerCooldown = constants.GetIntConstant("spectator_cheer_cooldown", 7);
            }
        }

        protected override void Start()
        {
            base.Start();
            // The intro sequence is started as soon as this HUD starts.
            PlayHudAnimation(HUDAnimation.IntroSequence);
        }

        public override void UpdateMana(BattleHudManaBarController.UpdateConfig config)
        {
            base.UpdateMana(config);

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

        private void ChangeCamera()
        {
            HailGame.Instance.ChangeReplayCam();
        }

        public override string GetEmoteLayerPath()
        {
            return "Hail/1.0_Battle/Emotes/EmotesLayer_Spectate";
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

        /// <summary>
        /// Each id is revealed at level 1. Ids already on the tray are ignored by the sub-HUD, so
        /// repeated ids change nothing.
        /// </summary>
        public void UpdateCardsRevealed(HailGame.PlayerTags player, List<string> cardsUsed)
        {
            if (player == HailGame.PlayerTags.PLAYER)
            {
                if (_PlayerHud != null)
                {
                    for (int i = 0; i < cardsUsed.Count; i++) {
                        _PlayerHud.OnPlayerCardUsed(cardsUsed[i], 1);
                    }
                }
            }
            else
            {
                if (_OpponentHud != null)
                {
                    for (int i = 0; i < cardsUsed.Count; i++) {
                        _OpponentHud.OnPlayerCardUsed(cardsUsed[i], 1);
                    }
                }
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

        public void CheerHome()
        {
            if (!_canCheer) {
                return;
            }
            // The team is mapped to its slot number before sending. The cooldown routine sets
            // _canCheer false before its first yield, so a second press in the same frame is
            // refused.
            int slot = AISystem.TeamToSlot(AISystem.TeamGoodGuys);
            ClientManager.Instance.SpectateService.SendCheer(slot);
            StartCoroutine(CheerCooldownRoutine(true));
        }

        public void CheerAway()
        {
            if (!_canCheer) {
                return;
            }
            int slot = AISystem.TeamToSlot(AISystem.TeamBadGuys);
            ClientManager.Instance.SpectateService.SendCheer(slot);
            StartCoroutine(CheerCooldownRoutine(false));
        }

        /// <summary>
        /// isHome picks which button plays the use animation while the other hides. The wait adds
        /// Time.deltaTime, so it runs on scaled time: the default of 7 lasts 7 seconds at time
        /// scale 1 and doesn't advance at 0. Afterwards both buttons are shown again and cheering
        /// is re-enabled.
        /// </summary>
        private IEnumerator CheerCooldownRoutine(bool isHome)
        {
            _canCheer = false;

            if (_CheerHomeAnim != null) {
                if (isHome) {
                    _CheerHomeAnim.Play(ANIM_CHEER_USE);
                } else {
                    _CheerHomeAnim.Play(ANIM_CHEER_HIDE);
                }
            }

            if (_CheerAwayAnim != null) {
                if (isHome) {
                    _CheerAwayAnim.Play(ANIM_CHEER_HIDE);
                } else {
                    _CheerAwayAnim.Play(ANIM_CHEER_USE);
                }
            }

            float timeElapse = 0f;
            while (timeElapse < _cheerCooldown) {
                timeElapse += Time.deltaTime;
                yield return null;
            }

            if (_CheerHomeAnim != null) {
                _CheerHomeAnim.Play(ANIM_CHEER_SHOW);
            }
            if (_CheerAwayAnim != null) {
                _CheerAwayAnim.Play(ANIM_CHEER_SHOW);
            }
            _canCheer = true;
        }

        public void OnAIEvent(AIEvent e)
        {
            switch (e.EventType)
            {
                case AIEvent.AIEventTypes.CARD_USED:
                    AIConfig_UseCard data = (AIConfig_UseCard) e.Arg;
                    if (data != null) {
                        int cost = (int)GamedataProvider.Gamedata.Cards.GetCardModelByID(data.CardId).Cost;
                        // Cards from TeamGoodGuys are revealed on the player's tray and cards from
                        // any other team on the opponent's.
                        if (data.Team == AISystem.TeamGoodGuys)
                        {
                            if (_PlayerHud != null)
                            {
                                _PlayerHud.OnPlayerCardUsed(data.CardId, 1);
                            }
                        }
                        else
                        {
                            if (_OpponentHud != null)
                            {
                                _OpponentHud.OnPlayerCardUsed(data.CardId, 1);
                            }
                        }
                    }

                    break;

                case AIEvent.AIEventTypes.ACTIVATE_SPECIAL:
                    if (e.Agent == null)
                    {
                        break;
                    }

                    // A special is reported as its owner's ability card, taken from the setup kept
                    // by the base class, and the agent's slot decides the side.
                    if (AISystem.SlotToTeam(e.Agent.Registers.Slot) == AISystem.TeamGoodGuys)
                    {
                        if (_PlayerHud != null)
                        {
                            _PlayerHud.OnPlayerCardUsed(_setupConfig.PlayerAbilityCard.GetID(), 1);
                        }
                    }
                    else
                    {
                        if (_OpponentHud != null)
                        {
                            _OpponentHud.OnPlayerCardUsed(_setupConfig.OpponentAbilityCard.GetID(), 1);
                        }
                    }

                    break;
            }
        }

        private void OnDestroy()
        {
            // Resets the global time scale and drops the AI event registration made in Init, after
            // checking the manager still exists.
            Time.timeScale = 1f;

            if (AIEventManager.Instance != null)
            {
                AIEventManager.Instance.UnRegisterForAllEvents(this);
            }
        }
    }
}
