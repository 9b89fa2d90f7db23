/*
 * Drives the in-battle HUD window. Init takes a Setup and the current battle mode's data, then
 * sets up the quit button, zeroed scores, the starting timer text, objects hidden for FTE battles,
 * the spectator badge and trophies. Each SetTimer call turns elapsed seconds into a regular or
 * overtime countdown, formats it, fires time callouts and starts overtime at the boundary second.
 * Health bars come from the FX pool, are kept in a list and go back to the pool on removal or
 * CleanUp. The last mana update is cached so Refresh can replay it, and many virtual members are
 * empty hooks for derived HUDs.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using TMPro;
using System.Collections.Generic;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Messages.Models;
using BELNEZA.Client;
using BELNEZA.FTE;

namespace Hail.UI
{
	public class BattleHudController : WindowController
	{
        /// <summary>
        /// Requested states for PlayHudAnimation; any value other than Hidden, IntroSequence and
        /// OutroSequence plays the idle animation.
        /// </summary>
        public enum HUDAnimation { Idle, Hidden, IntroSequence, OutroSequence }

        /// <summary>
        /// Startup values handed to Init and kept for GetHudSetup; of its fields the base class
        /// itself reads only OpponentInfo.
        /// </summary>
        public class Setup {
            public int StartMana;
            public int MaxMana;
            public float ManaFillTime;
            public int LoadoutTraySize;
            public UserInfoController.Config PlayerInfo;
            public UserInfoController.Config OpponentInfo;
            public CardData PlayerAbilityCard;
            public CardData OpponentAbilityCard;
        }

		//Timer
		[SerializeField] private int _CountdownSeconds = 60;
		[SerializeField] private GameObject _RegularTimer;
		[SerializeField] private TextMeshProUGUI _TimerText;
		[SerializeField] private GameObject _OvertimeTimer;
		[SerializeField] private TextMeshProUGUI _OvertimeText;
		/// <summary>
		/// Final-countdown callout colours: the start colour at 10 seconds left, blending to the
		/// end colour at 0.
		/// </summary>
		[SerializeField] private Color _CountdownStartColor = Color.yellow;
		[SerializeField] private Color _CountdownEndColor = Color.red;

		//Scores
		[SerializeField] private PulseTextController _PlayerScoreText;
		[SerializeField] private PulseTextController _OpponentScoreText;

		//Quit button
		[SerializeField] private GameObject _quitButton;

        /// <summary>
        /// Objects switched off in Init while FtueManager reports FTE battles; nothing in this
        /// class switches them back on.
        /// </summary>
        [SerializeField] private List<GameObject> _DisableForFte;

        [SerializeField] private GameObject _SpectateGroup;
        [SerializeField] private TextMeshProUGUI _SpectateCount;

        //HpBars
		private List<HealthBarBaseController> _healthBars = new List<HealthBarBaseController>();

        [SerializeField] private GameObject _WaitForOpponentWarning;
        public float WaitWarningThreshold = 2;

        protected Setup _setupConfig;
        /// <summary>
        /// Last non-null mana config, replayed by Refresh.
        /// </summary>
        private BattleHudManaBarController.UpdateConfig _lastManaUpdate;
        private BattleModesData _modeData;

        protected Action OnCloseMenu;
        protected Action OnCloseQuit;

        public bool AutoPlayAnim {
            get { return _WindowAnimator.AutoPlay; }
            set { _WindowAnimator.AutoPlay = value; }
        }

        public UserInfoController.Config OpponentConfig { get; protected set; }

		/// <summary>
		/// Animator state played for Hidden and at the end of the outro; derived HUDs may name a
		/// different state.
		/// </summary>
		protected virtual string ANIM_HUD_HIDDEN { get { return "ScreenBattleHudHidden"; } }

		/// <summary>
		/// Must run before SetTimer, because _modeData, which SetTimer reads, is looked up only
		/// here from the current battle mode type.
		/// </summary>
		public virtual void Init(Setup setup)
		{
            _setupConfig = setup;
            _modeData = GamedataManager.Instance.Gamedata.BattleModes.FindByPK(HailGame.Instance.BattleModeType);

			//Quit button
			if (_quitButton != null)
			{
                // The quit button is shown only for replays, when no client manager exists, or in
                // training; OnClickQuit applies a similar test but also lets spectate games
                // through.
                if ((HailGame.Instance.GameType == HailGame.GameTypes.REPLAY) ||  ClientManager.Instance == null || ClientManager.Instance.HailPVPService.IsTraining) {
					_quitButton.SetActive(true);	
				}else{
					_quitButton.SetActive(false);
				}
			}

            SetScore(HailGame.PlayerTags.PLAYER, 0, false);
            SetScore(HailGame.PlayerTags.OPPONENT, 0, false);
			// Shows the mode's full regular time; a negative RegularTimer marks an untimed mode
			// and hides both timers.
			SetTimerText(_modeData.RegularTimer, false);

            if (FtueManager.InFteBattles()) {
                for (int i = 0; i < _DisableForFte.Count; i++) {
                    _DisableForFte[i].SetActive(false);
                }
            }

            OpponentConfig = setup.OpponentInfo;
            // Spectators are read only when a client manager exists, matching the check used above.
            if (ClientManager.Instance != null) {
                UpdateSpectators(ClientManager.Instance.HailPVPService.Spectators);
            }

            // Trophies are shown in regular, friendly and FTE modes and hidden in all others.
            if (_modeData.Mode == DataBattleMode.REGULAR || _modeData.Mode == DataBattleMode.FRIENDLY || _modeData.Mode == DataBattleMode.FTE) {
                ToggleTrophies(true);
            } else {
                ToggleTrophies(false);
            }

        }

        public void ToggleWaitingForOpponent(bool show) {
            if (_WaitForOpponentWarning != null) {
                _WaitForOpponentWarning.SetActive(show);
            }
        }

        public Setup GetHudSetup() {
            return _setupConfig;
        }

		/// <summary>
		/// Hidden and OutroSequence mark the HUD as down at once, while IntroSequence marks it up
		/// only when the intro finishes and then calls OnIntroSequenceComplete.
		/// </summary>
		public void PlayHudAnimation( HUDAnimation anim )
		{
			switch (anim) 
			{
				case HUDAnimation.Hidden:
					RenderGlobals.HudIsUp(false);
					_WindowAnimator.anim.Play( ANIM_HUD_HIDDEN );
					break;

				case HUDAnimation.IntroSequence:
					//show intro sequence. single invocation
					_WindowAnimator.StartIntroSequence( () => { RenderGlobals.HudIsUp(true);  OnIntroSequenceComplete(); } );
					break;

				case HUDAnimation.OutroSequence:
					//show outro sequence then leave invisible
					RenderGlobals.HudIsUp(false);
					// When the outro finishes, the hidden state is played so the HUD stays
					// invisible instead of going back to idle.
					_WindowAnimator.Play( WindowAnimationController.WindowAnims.OUTRO, () => { _WindowAnimator.anim.Play( ANIM_HUD_HIDDEN ); } );
					break;
					
				default:
					//let aimator play the idle
					_WindowAnimator.Play( WindowAnimationController.WindowAnims.IDLE );
					break;
			}
		}

		protected virtual void OnIntroSequenceComplete() { }

	
		public override void Refresh()
		{
			// Replays the cached config; before the first mana update it is null and UpdateMana
			// returns at once.
			UpdateMana( _lastManaUpdate );
			UpdateLoadout();
		}

        /// <summary>
        /// Null configs are ignored, so the cache keeps its last value; an override that skips this
        /// base leaves Refresh replaying an older config.
        /// </summary>
        public virtual void UpdateMana(BattleHudManaBarController.UpdateConfig config) {
            if (config == null) {
                return;
            }
            _lastManaUpdate = config;
        }
        public virtual void UpdateLoadout() { }

		/// <summary>
		/// Updates the corner score with a pulse and shows a score popup for that side on the
		/// overlay layer. The popup starts at score - 1, plays up to score and then runs its own
		/// outro; for a score of 3 it shows 2 and counts up to 3.
		/// </summary>
		public void OnPlayerScored(HailGame.PlayerTags tag, int score, string nickname)
		{
            GameObject go;
            if (tag == HailGame.PlayerTags.OPPONENT) {
                go = UIPrefabsManager.Load("Hail/1.0_Battle/Score_Enemy", false, true); 
            } else {
                go = UIPrefabsManager.Load("Hail/1.0_Battle/Score_Player", false, true); 
            }
           
            SetScore(tag, score, true);
			WindowsManager.AddToCanvas(go, UILayer.OVERLAY);
			
			BattleHudPlayerScoreController controller = go.GetComponent<BattleHudPlayerScoreController>();
            controller.Init(score - 1, nickname);
            controller.Play(score, controller.PlayOutro);
		}

        private void SetScore( HailGame.PlayerTags tag, int score, bool pulse ) {
            if (tag == HailGame.PlayerTags.PLAYER) {
                if(_PlayerScoreText != null)
                    _PlayerScoreText.SetText( score.ToString(), pulse );
            } else {
                if (_OpponentScoreText != null)
                    _OpponentScoreText.SetText( score.ToString(), pulse );
            }
        }

		public void OnClickQuit()
		{
            // Quitting is allowed only in replay or spectate games, when there is no client
            // manager, or in training; otherwise the click does nothing.
            if (HailGame.Instance.GameType != HailGame.GameTypes.REPLAY && HailGame.Instance.GameType != HailGame.GameTypes.SPECTATE
                && ClientManager.Instance != null && !ClientManager.Instance.HailPVPService.IsTraining) {
                return;
            }

            // The paused state and the current scale are both captured before the scale is forced
            // to 1 while the alert is open.
            bool wasPaused = Time.timeScale == 0;
            float prevTimescale = Time.timeScale;

			if(OnCloseMenu != null)
				OnCloseMenu();

			Time.timeScale = 1;

			// Accepting sets prevTimescale to 1, so if OnClose runs afterwards it restores normal
			// speed rather than the saved scale.
			Action acceptAction = () => {
				prevTimescale = 1;
				if(BattleHudManager.Instance != null)
					BattleHudManager.Instance.OnClickContinue();
			};

			Alert.Config config = new Alert.Config
			{
				Title = LocalizationManager.Instance.Localize("ID_QUITBATTLE_TITLE"),
				Message = LocalizationManager.Instance.Localize("ID_QUITGAME_ARE_YOU_SURE"),
				UILayer = UILayer.POPUP,
				WindowActions = new List<Action> { acceptAction },
				ButtonInfo = new List<string> { LocalizationManager.Instance.Localize("ID_QUITGAME_QUIT") },
			};
			// Closing restores the saved scale, e.g. 0 if the game was paused and the player
			// cancelled; OnCloseQuit fires only if the game was not paused before the click.
			config.OnClose = () => {
				Time.timeScale = prevTimescale;
				if(OnCloseQuit != null && !wasPaused) {
					OnCloseQuit();
				}
			};
			Alert.Show(config);
		}

		/// <summary>
		/// Returns every tracked health bar to the FX pool; entries that compare as null are
		/// skipped.
		/// </summary>
		public void CleanUp() {
			for (int i = 0; i < _healthBars.Count; i++) {
                if (_healthBars[i] == null) {
                    continue;
                }
				FXPoolManager.Instance.Release( _healthBars[i].gameObject );
			}
		}

        public virtual string GetEmoteLayerPath() {
            return "Hail/1.0_Battle/Emotes/EmotesLayer";
        }

        public void UpdateSpectators(int count) {
            if(_SpectateGroup == null || _SpectateCount == null) {
                return;
            }

            // The badge is hidden when nobody is spectating, but the count text is still updated.
            _SpectateGroup.SetActive(count > 0);
            _SpectateCount.text = count.ToString();
        }

        /// <summary>
        /// Turns elapsed seconds into the displayed countdown. With RegularTimer 180 and
        /// OvertimeLength 60, elapsed 100 shows 1:20, and elapsed 180 shows 0:00 and starts
        /// overtime. Elapsed 200 is overtime and shows 60 - 20 = 40, i.e. 0:40. Nothing happens
        /// unless the game is running, or when RegularTimer is negative.
        /// </summary>
        public void SetTimer(int elapsedSeconds)
        {

            if (HailGame.Instance.GameState != HailGame.GameStates.RUNNING) {
                return;
            }

            if (_modeData.RegularTimer < 0)//infinite
            { 
                return;
            }

            int time;
            // The test is strictly greater, so the exact boundary second still counts as regular
            // time.
            bool isOvertime = elapsedSeconds > _modeData.RegularTimer;

            //set timer to the overtime
            if (isOvertime)
            {
                time = _modeData.OvertimeLength - (elapsedSeconds - _modeData.RegularTimer);
            }
            else
            {
                time = _modeData.RegularTimer - elapsedSeconds;
            }

            SetTimerText(time, isOvertime);
            ShowTimeCallouts(time, isOvertime);

            //display overtime message
            if (elapsedSeconds == _modeData.RegularTimer)
            {
                // Overtime starts only on the exact boundary second, so a run of SetTimer calls
                // that skips that value never starts it here.
                StartOvertime();
            }
        }

        private void SetTimerText(int totalSeconds, bool isOvertime = false)
        {
            //Do not show timer
            if (totalSeconds < 0)
            {
                _RegularTimer.SetActive(false);
                _OvertimeTimer.SetActive(false);
                return;
            }

            // Splits the total into minutes and zero-padded seconds, e.g. 125 gives 2:05.
            int minutes = totalSeconds / 60;
            int seconds = totalSeconds - (60 * minutes);

            // Only the timer for the current phase is shown; the other is hidden.
            _RegularTimer.SetActive(!isOvertime);
            _OvertimeTimer.SetActive(isOvertime);

            if (isOvertime)
                _OvertimeText.text = string.Format("{0}:{1:00}", minutes, seconds);
            else
                _TimerText.text = string.Format("{0}:{1:00}", minutes, seconds);
        }

        private void ShowTimeCallouts(int currentSeconds, bool isOvertime = false)
        {
            // Callouts are skipped while the actor manager is fast-updating, and they fire only
            // within the last _CountdownSeconds seconds.
            if (!ActorManager.Instance.IsFastUpdating && currentSeconds <= _CountdownSeconds)
            {
                // At the full countdown mark (60 by default) in regular time, the music cue and
                // time callout play, followed by an energy multiplier callout passed as the
                // callout's callback. In overtime this mark shows nothing.
                if (currentSeconds == _CountdownSeconds && !isOvertime)
                {
                    AudioManager.Instance.PlayMusic("AudioEvent_60_seconds.prefab", AudioManager.Instance.GetLevelMusicVolume());
                    GlobalCalloutsController.ShowCallout(currentSeconds.ToString(), "Hail/1.0_Battle/Callouts/Time_60secs", () =>
                    {
                        // The multiplier is ManaInterval over EscalationInterval, e.g. 4 and 2
                        // give x2.0.
                        float mult = (float)_modeData.ManaInterval / (float)_modeData.EscalationInterval;
                        string energy = " " + LocalizationProvider.Localize("ID_BATTLE_HUD_ENERGY") + "!";
                        GlobalCalloutsController.ShowCallout("x" + mult.ToString("0.0") + energy, "Hail/1.0_Battle/Callouts/Time_DoubleEnergy");
                    });
                }
                else if (currentSeconds == _CountdownSeconds * 0.5f)
                {
                    // The half mark is compared as a float, so an odd mark such as 45 never
                    // matches. At 30 the audio plays only in regular time, but the callout shows
                    // in both phases.
                    if (!isOvertime)
                    {
                        AudioManager.Instance.PlayMusic("AudioEvent_30_seconds.prefab", AudioManager.Instance.GetLevelMusicVolume());
                    }
                    GlobalCalloutsController.ShowCallout(currentSeconds.ToString(), "Hail/1.0_Battle/Callouts/Time_30secs");
                }
                else if (currentSeconds == 11)
                {
                    // At 11 seconds left the final-countdown label shows, one second before the
                    // numbered countdown begins.
                    GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_BATTLE_HUD_BATTLEENDSIN"), "Hail/1.0_Battle/Callouts/Time_FinalCountdown");
                }
                else if (currentSeconds <= 10)
                {
                    // From 10 seconds down, each second plays its own numbered sound and shows a
                    // coloured callout.
                    AudioManager.Instance.PlayFromAudioBank("battle_countdown_" + currentSeconds);
                    // The blend factor is seconds over 10, so 5 seconds left gives a colour
                    // halfway between the two.
                    Color c = Color.Lerp(_CountdownEndColor, _CountdownStartColor, Mathf.Clamp(currentSeconds / 10f, 0, 1));
                    GlobalCalloutsController.ShowCallout(currentSeconds.ToString(), c, "Hail/1.0_Battle/Callouts/Time_FinalCountdown");
                }
            }
        }

        private void StartOvertime()
        {
            // The sudden-death cue and callouts show only when HailGame accepts the overtime
            // start; the callout for the added seconds is passed as the first callout's callback.
            if (HailGame.Instance.StartOvertime())
            {
                AudioManager.Instance.PlayMusic("AudioEvent_sudden_death.prefab", AudioManager.Instance.GetLevelMusicVolume());
                GlobalCalloutsController.ShowCallout(LocalizationProvider.Localize("ID_BATTLE_HUD_SUDDENDEATH"), "Hail/1.0_Battle/Callouts/Time_SuddenDeath", () =>
                {
                    GlobalCalloutsController.ShowCallout("+" + _modeData.OvertimeLength + "s", "Hail/1.0_Battle/Callouts/Time_ExtraTime");
                });
            }
        }

        protected virtual void ToggleTrophies(bool enable) {
        }
		/// <summary>
		/// Empty hooks; derived HUDs supply the behaviour.
		/// </summary>
		public virtual void AddNextCardToLoadoutQueue(HailGame.PlayerTags owner, CardData card, float cooldownSeconds) {}
        public virtual void DecreaseAbilityTimer(HailGame.PlayerTags player, int ticks) {}
		public virtual void IncreaseDropZone(bool left) { }
        public virtual void CleanUpSpawn(string unitId) {}

		/// <summary>
		/// An objective register equal to KING gives a king tower bar, any other positive value
		/// gives a tower bar, and otherwise a unit bar is used. The bar is taken from the FX pool,
		/// keyed by the actor's data ID; when the pool yields nothing, null is returned.
		/// </summary>
		public HealthBarBaseController AddHealthBar(HailActor actor, int maxHp, int maxShield, HailGame.PlayerTags owner)
		{
            HealthBarBaseController.BarType type = HealthBarBaseController.BarType.Unit;

            if (actor.Agent.Registers.Objective == (int)Hail.HailModel.EnumObjectiveType.KING) { 
                type = HealthBarBaseController.BarType.King_Tower;
            }else if (actor.Agent.Registers.Objective > 0) { 
                type = HealthBarBaseController.BarType.Tower;
            }

            GameObject prefab = UIPrefabsManager.Load(HealthBarBaseController.GetHealthBarPrefabForType(type), false);
            GameObject go = FXPoolManager.Instance.Get(prefab, actor.Agent.DataID);
			if (go != null)
			{
				WindowsManager.AddToCanvas (go, UILayer.BATTLE);
				
				HealthBarBaseController controller = go.GetComponent<HealthBarBaseController>();
                // The bar's callback removes and releases it through RemoveHpBar.
                controller.Init (actor, maxHp, maxShield, owner, () => { RemoveHpBar( controller ); });

				// Removing before adding keeps one list entry per controller when the pool hands
				// back a bar that is already tracked.
				_healthBars.Remove( controller );
				_healthBars.Add( controller );

				return controller;
			}
            return null;
		}

        public void RemoveHpBar( HealthBarBaseController bar ) {
            _healthBars.Remove( bar );
            FXPoolManager.Instance.Release( bar.gameObject );
        }

        /// <summary>
        /// Passes the hide flag to every tracked bar's RefreshPosition.
        /// </summary>
        public void RefreshHealthBars( bool hide = false ) {
            for (int i = 0; i < _healthBars.Count; i++) {
                _healthBars[i].RefreshPosition(hide);
            }
        }

        /// <summary>
        /// Debug setters with empty bodies in this class.
        /// </summary>
        public void DebugSetCardSlot(int index, CardData data) { }

        public void DebugSetNextCard(CardData data) { }

	}
}
