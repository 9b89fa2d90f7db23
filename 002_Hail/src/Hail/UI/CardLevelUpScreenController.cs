using System;
using System.Collections;
using UnityEngine;
using BELNEZA.Client.Model;
using TMPro;
using BELNEZA.Client.Gamedata;
using System.Collections.Generic;
using BELNEZA.Client;
using BELNEZA.Keystone;
using BELNEZA.Events;
using UI;

namespace Hail.UI
{
	/// <summary>
	/// Full-screen level-up sequence: intro, bar drain, level change, stats, then an end wait. Each
	/// step can be skipped by tapping.
	/// </summary>
	public class CardLevelUpScreenController : WindowController 
	{
		#region Inspector

		[SerializeField]
		private Animation _Animation;

		[SerializeField]
		private TextMeshProUGUI _UnitNameText;

		[SerializeField]
		private LoadoutSlotProgressBarController _ProgressBar;

		[SerializeField]
		private PulseTextController _BarText;

		[SerializeField]
		private UICharacterCardView _CardView;

		[SerializeField]
		private StatsDisplayController _StatsDisplay;
		#endregion

		#region Inspector | Animation

		private const string CLIP_LEVEL_UP_INTRO = "CardLevelUpIntro";
		private const string CLIP_LEVEL_UP_INTRO_FAST = "CardLevelUpIntroFast";
		private const string CLIP_LEVEL_UP_GLOW = "CardLevelUp";

		#endregion

		#region Private Variables

		/// <summary>
		/// Determins if level up animation scene has completed
		/// </summary>
		private bool _levelUpComplete = false;

		/// <summary>
		/// Determines if we should fast forward to the next step.
		/// </summary>
		private bool _fastForward = false;

		/// <summary>
		/// Callback when exited the popup.
		/// </summary>
		private Action _onComplete;

		/// <summary>
		/// The current animation state
		/// </summary>
		private LevelUpAnimStates _state = LevelUpAnimStates.IDLE;

		/// <summary>
		/// Use custom audio clip for progress bar
		/// </summary>
		private bool useAudioBank = false;

		/// <summary>
		/// Gets the end timer (max time for laggers).
		/// </summary>
		private float _EndTimer = 1f;

		/// <summary>
		/// The buffer time for animations during tapping.
		/// </summary>
		private float _TapBuffer = 0.1f;

		/// <summary>
		/// How long should the progress bar take to grow.
		/// </summary>
		[SerializeField]
		private float _TotalBarAnimationTime = 1f;

		#endregion

		#region API

        /// <summary>
        /// Init the popup for the card level up scene.
        /// </summary>
        /// <param name="cardToUpgrade">Card to upgrade</param>
        /// <param name="onAnimationsComplete">The animation complete callback</param>
        public void Init(UserCard cardToUpgrade, Action onUpgradeComplete, Action onAnimationsComplete) {
			_onComplete = onAnimationsComplete;

			// Bar tick sounds play only when the progress bar has an audio bank ID set.
			if (!string.IsNullOrEmpty(_ProgressBar.AudioBankId)) {
				useAudioBank = true;
			}

			// Save playerdata data ref in prev state
			UserCard previousCard = UserCard.CopyCard(cardToUpgrade);
			int required = GamedataManager.Instance.Gamedata.CardLevelRequirements.RequiredDuplicatesForLevel(previousCard.Level + 1, cardToUpgrade.Model.RarityType);

			// Init state
			_ProgressBar.Set(required, required, LoadoutSlotProgressBarController.BarState.UpgradableLoop);

			if (_UnitNameText != null) {
				_UnitNameText.text = cardToUpgrade.Model.GetLocalizedName();
			}

			UICharacterCardView.CharConfig config = new UICharacterCardView.CharConfig();
			config.SpritePath = previousCard.Model.Icon;
            // The card view expects the icon path without this prefix.
            config.SpritePath = config.SpritePath.Replace("pf_", string.Empty);
			config.Cost = (int)previousCard.Model.Cost;
			config.Rarity = (int)previousCard.Model.Rarity;
			config.State = UICharacterCardView.State.ACTIVE;
			config.SmallText = string.Empty;
			config.MainText = LocalizationManager.Instance.Localize("ID_CARD_SLOT_LEVEL") + " " + previousCard.Level;
			config.MainTextColor = global::UI.UIColorsHelper.GetRarityColor(previousCard.Model.RarityType).TextColor;
			config.LabelColor = global::UI.UIColorsHelper.GetRarityColor(previousCard.Model.RarityType).SecondaryColor;
			config.ShowLabel = true; 

			_CardView.SetConfig(config);

			// This resets the animeted properties
			if (_Animation != null) {
				// Playing, sampling, then stopping poses the clip at its first frame without
				// playing it, so the card starts from the intro's start pose.
				_Animation.Play(CLIP_LEVEL_UP_INTRO);
				_Animation.Sample();
				_Animation.Stop();
			}

			// Level up card
			WindowsManager.ShowLoading(LoadingViewType.UI, true);
			// The sequence only starts in the callback, after the upgrade result has come back.
			CardManager.Instance.LevelUpCard(cardToUpgrade, (err) =>
			{
				WindowsManager.HideLoading(LoadingViewType.UI);
				if (onUpgradeComplete != null) {
					onUpgradeComplete();
				}

				if (err != null) {
					// Error occured in leveling up a card, don't start the animation and treat it like max level.
					_levelUpComplete = true;                    
					Close();

					return;
                }

                if (_StatsDisplay != null)
                {
                    // The stats shown are those of the level before the upgrade; the stats step
                    // animates them in later.
                    List<StatInfoUtility.IStatInfo> statsToDisplay = StatInfoUtility.GetStatsForCard(previousCard.Model, previousCard.Level, false);
                    _StatsDisplay.SetStats(previousCard.Model, previousCard.Level,
                        StatInfoUtility.StatsDisplayType.ALL, true, true, true,
                        "Hail/3.0_DeckManagement/StatWidget", false);
                }

				// Start the animations
				// Next map to next level's required's duplicates.
				int newRequired = GamedataManager.Instance.Gamedata.CardLevelRequirements.RequiredDuplicatesForLevel(cardToUpgrade.Level + 1, cardToUpgrade.Model.RarityType);
				// cardToUpgrade is read here for its new level, while required still holds the old
				// amount.
				InternalStartLevelUp(required, cardToUpgrade.Level, newRequired, cardToUpgrade.Model.RarityType);
			});
        }

		/// <summary>
		/// Starts the card level up scene
		/// </summary>
		public void InternalStartLevelUp(int requiredCards, int newLevel, int newRequired, GameplayCommon.RarityTypes rarity) {
			StartCoroutine(InternalStartLevelUpRoutine(requiredCards, newLevel, newRequired, rarity));
		}

		/// <summary>
		/// Starts the card level up scene
		/// </summary>
		private IEnumerator InternalStartLevelUpRoutine(int requiredCards, int newLevel, int newRequired,
			GameplayCommon.RarityTypes rarity) {
			// Check to see if we reached max level. If so update new required amount.
			bool maxLevel = false;
			if(newLevel >= GamedataManager.Instance.Gamedata.CardLevelRequirements.MaxLevelForRarity(rarity)) {
				maxLevel = true;
				// At max level there is no next requirement, so the bar shows the rarity's
				// overdraft limit instead.
				newRequired = GamedataProvider.Gamedata.Constants.GetCardOverdraftLimitForRarity(rarity);
            }

			bool stopAnim = false;

			// 1) Intro animation and skip
			stopAnim = ChangeState(LevelUpAnimStates.CARD_INTRO);

			// Play animation sound
			AudioManager.Instance.PlayFromAudioBank("ui_card_levelup");

			// Play Animation
			PlayCardIntroAnimation(() => {
				// Each step ends when its clip finishes or when a tap sets _fastForward, whichever
				// comes first.
				_fastForward = true;
			});

			// Tapping immediately on load screens would otherwise skip everything.
			yield return new WaitForSeconds(_TapBuffer);

			while (!stopAnim) {

				if (_fastForward) {
					stopAnim = true;
					FastForwardCardIntroAnimation();
				}

				yield return null;
			}

			// 2) Bar drain animation and skip
			stopAnim = ChangeState(LevelUpAnimStates.DRAIN_BAR);

			// To prevent tapping from skipping
			yield return null;

			// Both arguments are the old required amount; the drain runs from full down to zero.
			PlayBarDrainAnimation(requiredCards, requiredCards, () => {
				_fastForward = true;
			});

			// Tapping immediately on load screens would otherwise skip everything.
			yield return new WaitForSeconds(_TapBuffer);

			while (!stopAnim) {
				// Whenever we fast forward, just stop the progress bar animation and reset the bar.
				// This is to prevent the bar from animating after fast forward is done.
				yield return null;
				if (_fastForward) {
					stopAnim = true;
					// Stops the bar's own animation so it does not keep moving after the bar is
					// reset below.
					_ProgressBar.Stop();
				}
			}

			// Reset the bar state to match the new required amount
			if(maxLevel) {
				// Change back to the max and update [0/max]
				_ProgressBar.Set(0, newRequired, LoadoutSlotProgressBarController.BarState.Max);

			} else {
				// Change to the new required to level up and set back to idle, update updated [0/required]
				_ProgressBar.Set(0, newRequired, LoadoutSlotProgressBarController.BarState.Idle);
			}

			// 3) Level up and skip
			stopAnim = ChangeState(LevelUpAnimStates.LEVEL_UP);

			// To prevent tapping from skipping
			yield return null;

			PlayLevelUpAnimation(newLevel, () => {
				_fastForward = true;
			});

			// Tapping immediately on load screens would otherwise skip everything.
			yield return new WaitForSeconds(_TapBuffer);

			while (!stopAnim) {
				if (_fastForward) {
					stopAnim = true;
				}

				yield return null;
			}

			// 4) Stats and skip
			stopAnim = ChangeState(LevelUpAnimStates.STATS);

			// To prevent tapping from skipping
			yield return null;

			PlayStatsAnimation(() => {
				// The stats step ends only through its callback; taps in the STATS state are
				// ignored by Click.
				stopAnim = true;
			}, true);

			// Tapping immediately on load screens would otherwise skip everything.
			yield return new WaitForSeconds(_TapBuffer);

			while (!stopAnim) {
				yield return null;
			}

			// 5) Wait for everything to settle and for user to dismiss
			// "END" represents state when all animations are finished. User now has control to dismiss.
			stopAnim = ChangeState(LevelUpAnimStates.END);

			// To prevent tapping from skipping
			yield return null;

			float timer = 0;

			// Tapping immediately on load screens would otherwise skip everything.
			yield return new WaitForSeconds(_TapBuffer);

			// End animation.
			while (!stopAnim) {
				timer += Time.deltaTime;

				// The end step finishes by itself after _EndTimer seconds, 1 by default, or
				// earlier on a tap.
				if (timer >= _EndTimer || _fastForward) {
					stopAnim = true;
				}

				yield return null;
			}

			// From here Close is allowed to finish and invoke the completion callback.
			_levelUpComplete = true;
        }

        /// <summary>
        /// Plays the card intro animation which includes the animation of colors.
        /// </summary>
        /// <param name="onComplete"></param>
		private void PlayCardIntroAnimation(Action onComplete) {
			if (_Animation != null) {
				AudioManager.Instance.PlayFromAudioBank("ui_card_upgrade");
				StartCoroutine(_Animation.PlayWithCallback(CLIP_LEVEL_UP_INTRO, () => {
					if (onComplete != null) {
						onComplete();
					}
				}));
			}
		}

		/// <summary>
		/// Fasts forward the previous animation.
		/// </summary>
		private void FastForwardCardIntroAnimation(Action onComplete = null) {
            if (_Animation != null) {
				StartCoroutine(_Animation.PlayWithCallback(CLIP_LEVEL_UP_INTRO_FAST, () => {
					if (onComplete != null) {
						onComplete();
					}
				}));
			}
		}

		/// <summary>
		/// Starts the bar drain animation. This animates the progress bar shrinking due to going from 0 => level required.
		/// </summary>
		private void PlayBarDrainAnimation(int current, int required, Action onComplete) {
			StartCoroutine(BarDrainAnimation(current, required, onComplete));
		}

		/// <summary>
		/// Animates the card bar draining.
		/// </summary>
		/// <returns></returns>
		private IEnumerator BarDrainAnimation(int current, int required, Action onComplete) {
			bool animDone = false;

			// Fill up the bar to required.
			int currentAmount = required;
			string lastAmount = string.Empty;
			float time = 0;

			// Drain the bar to 0.
			_ProgressBar.Animate(0, required, LoadoutSlotProgressBarController.BarState.Idle, () => { animDone = true; }, _TotalBarAnimationTime);

			while (time <= _TotalBarAnimationTime) {
				if(_fastForward) { 
					// Jumping time to the end makes the next lerp land on 0, so the text shows
					// 0/required at once.
					time = _TotalBarAnimationTime;
					animDone = true;
				}

				time += Time.deltaTime;

				// Calculates the percentage the bar should display with 0 == currentAmount. Always down from here.
				currentAmount = (int)Mathf.Lerp(required, 0, time / _TotalBarAnimationTime);

				_BarText.SetText(currentAmount + "/" + required, false);
				// The tick sound plays only when the shown number changes, not on every frame.
				if (_BarText.Text != lastAmount) {
					PlayAudioProgress();
					lastAmount = _BarText.Text;
				}

				yield return null;
			}

			while(!animDone) {
				yield return null;
			}

			if (onComplete != null) {
				onComplete();
			}
		}

		/// <summary>
		/// Plays the audio for the bar progress animation.
		/// </summary>
		private void PlayAudioProgress() {
			if(useAudioBank) {
				AudioManager.Instance.PlayFromAudioBank(_ProgressBar.AudioBankId);
			}
		}

		/// <summary>
		/// Plays the card level up animation which includes the animation of colors.
		/// </summary>
		/// <param name="onComplete"></param>
		private void PlayLevelUpAnimation(int newLevel, Action onComplete) {
			if (_Animation != null) {
				_CardView.PulseText.SetText(
					LocalizationManager.Instance.Localize("ID_CARD_SLOT_LEVEL") + " " + newLevel,
					true);

				StartCoroutine(_Animation.PlayWithCallback(CLIP_LEVEL_UP_GLOW, () => {
					if (onComplete != null) {
						onComplete();
					}
				}));
			}
		}		

		private void PlayStatsAnimation(Action onComplete, bool skippable = false) {
            if (_StatsDisplay != null)
            {
                // With no stats display the callback runs at once, so the sequence cannot stall at
                // this step.
                _StatsDisplay.AnimatsStatsIn(onComplete, true, true, skippable);
            }
            else if (onComplete != null)
            {
                onComplete();
            }
		}

		/// <summary>
		/// Exit the popup.
		/// </summary>
		public override void Close() {
			// If level up scene is done then return to normal state.
			// Otherwise, do nothing.
			if(!_levelUpComplete) {
				// Blocks closing during the sequence, so taps or back actions cannot close the
				// screen mid-animation.
				return;
			}

			if (_onComplete != null) {
				_onComplete();
			}
			
			base.Close();
		}

		private void OnDestroy() {
			GameEventsManager.Instance.BroadcastMessage("ON_CARD_LEVEL_UP_DESTROYED");
        }
		#endregion

		#region Logic

		/// <summary>
		/// Clears any pending tap, so a tap from the previous step cannot skip the new one; callers
		/// use the false it returns to reset their stop flag.
		/// </summary>
		private bool ChangeState(LevelUpAnimStates state) {
			_state = state;
			_fastForward = false;

			return false;
		}

		private void Click() {
			switch (_state) {
				case LevelUpAnimStates.IDLE:
				case LevelUpAnimStates.CARD_INTRO:
				case LevelUpAnimStates.DRAIN_BAR:   
				case LevelUpAnimStates.LEVEL_UP:    
				// STATS is left out, so a tap during the stats step does not set _fastForward.
				case LevelUpAnimStates.END:         if (!_fastForward) { _fastForward = true; }  break;
			}
		}

		private void Update() {
			// Push bar forward mouse inputs
			if (Input.GetMouseButtonDown(0) || Input.touchCount > 0) {
				Click();
			}
		}

		#endregion

		#region Animation Enums

		private enum LevelUpAnimStates {
			IDLE = 0,
			CARD_INTRO,
			DRAIN_BAR,
			LEVEL_UP,
			STATS,
			END
		}

		#endregion

	}
}
