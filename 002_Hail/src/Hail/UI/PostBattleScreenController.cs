/*
 * Shows the post-battle results window. Init stores the results, game type and continue callback.
 * It then sets up the revenge UI, the draw or win/lose elements, the result audio, both players'
 * info, the trophy change, the rewards and the emote button. When the window intro completes, the
 * opponent's stars fill, then the player's, then the win effect and results clip play, with the
 * rewards intro after them. OnClickContinue stops the win effect and calls the stored callback.
 * Init must run before the intro completes, because the animation chain reads _results.
 */
using System;
using TMPro;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.Utilities;
using UnityEngine;
using UnityEngine.UI;
using System.Collections.Generic;
using Hail.UI.Common;
using UI;

namespace Hail.UI
{
	public class PostBattleScreenController : WindowController
	{
		#region Inspector

		[SerializeField] private Animation ResultsAnimation;

		[SerializeField] private RewardGroupController RewardsGroup;

		[SerializeField] private TextMeshProUGUI Trophies;
		[SerializeField] private GameObject TrophiesGroup;

		#pragma warning disable 649

		[SerializeField]
		private PlayerScore
			Player;

		[SerializeField]
		private PlayerScore
			Opponent;

		[SerializeField]
		private GameObject[]
			ShowOnDrawObjects;

		[SerializeField]
		private GameObject[]
			HideOnDrawObjects;

		[SerializeField]
		private GameObject				EmoteButton;

		[SerializeField]
		private GameObject				RevengeButton;

		[SerializeField]
		private GameObject				ContinueButton;

		[SerializeField] private global::UI.TimerWidgetController timer;

		[SerializeField] private UIFXController FXWin;

		#pragma warning restore 649

		/// <summary>
		/// Filled by the caller and passed to Init. asyncMatch defaults to true, and that alone
		/// keeps the revenge UI off.
		/// </summary>
		[Serializable]
		public class BattleResults
		{
			public string PlayerName = string.Empty;
			public string PlayerGuildName = string.Empty;
			public string PlayerGuildIcon = string.Empty;
			public int PlayerScore;

			public string OpponentName = string.Empty;
			public string OpponentGuildName = string.Empty;
			public string OpponentGuildIcon = string.Empty;
			public int OpponentScore;

			public int TrophyDelta;

			public List<BELNEZA.Client.Gamedata.IConsumable> Drops = new List<BELNEZA.Client.Gamedata.IConsumable>();

			public HailGame.GameResults	GameResult;

			public bool asyncMatch = true;

			public bool oneTimeMatch;
		}

		[Serializable]
		public class PlayerScore
		{
			public UserInfoController UserInfo;
			public TextMeshProUGUI OutcomeText;
			public StarRatingController ScoreController;
		}
		#endregion

		#region Variables

		private const string ANIM_RESULTS = "PostBattle_Results";
		private const string ANIM_REWARDS_INTRO = "PostBattle_RewardsIntroNew";

		private BattleResults _results;

		#endregion

		#region Public

		public void Init(BattleResults results, HailGame.GameTypes gameType, Action onContinue)
		{
			_results = results;
			_onContinue = onContinue;
			_gameType = gameType;

			// Hides the revenge button and timer first. The revenge controller on this GameObject
			// is initialized only when DisplayRevengeUI passes, and it is told whether the player
			// won.
			DisableRevengeUI();

			bool activatedRevengeUI =  DisplayRevengeUI(results, gameType);
			if (activatedRevengeUI)
			{
				// The component is fetched from this same GameObject, so it must be present
				// whenever revenge applies.
				revengeOptionsController = gameObject.GetComponent<global::UI.RevengeOptionsController>();
				revengeOptionsController.Init(results.GameResult == HailGame.GameResults.PLAYER_WIN);
			}

			if (_results.GameResult == HailGame.GameResults.DRAW)
			{
				// On a draw, ShowOnDrawObjects are shown and HideOnDrawObjects are hidden, and
				// neither outcome text is changed.
				ToggleElements(true);
			}
			else
			{
				ToggleElements();

				// The outcome text is shown only on the winner's side.
				Player.OutcomeText.gameObject.SetActive(_results.GameResult == HailGame.GameResults.PLAYER_WIN);
				Opponent.OutcomeText.gameObject.SetActive(_results.GameResult == HailGame.GameResults.OPPONENT_WIN);
			}

			AudioManager.Instance.StopMusic();
			// A draw plays the win sound.
			if (_results.GameResult == HailGame.GameResults.PLAYER_WIN || _results.GameResult == HailGame.GameResults.DRAW)
			{
				AudioManager.Instance.PlayFromAudioBank("battle_win");
			}
			else
			{
				AudioManager.Instance.PlayFromAudioBank("battle_lose");
			}

			if (Player != null && Player.UserInfo != null)
			{
				Player.UserInfo.Init(new UserInfoController.Config
				{
					Nickname = results.PlayerName,
					GuildName = results.PlayerGuildName,
					GuildIcon = results.PlayerGuildIcon,
				});
			}

			if (Opponent != null && Opponent.UserInfo != null)
			{
				Opponent.UserInfo.Init(new UserInfoController.Config
				{
					Nickname = results.OpponentName,
					GuildName = results.OpponentGuildName,
					GuildIcon = results.OpponentGuildIcon,
				});
			}

			if (TrophiesGroup != null)
			{
				// A zero change hides the group. Other values show a sign, e.g. 12 shows "+12" and
				// -8 shows "-8".
				if (results.TrophyDelta == 0)
				{
					TrophiesGroup.SetActive(false);
				}
				else if (Trophies != null)
				{
					if (results.TrophyDelta >= 0)
					{
						Trophies.text = "+" + results.TrophyDelta;
					}
					else
					{
						Trophies.text = results.TrophyDelta.ToString();
					}
				}
			}

			SetRewardsGroup();

			if (EmoteButton != null)
			{
				// The emote button is hidden for replays and spectating.
				EmoteButton.SetActive(gameType != HailGame.GameTypes.REPLAY && gameType != HailGame.GameTypes.SPECTATE);
			}
		}

		protected override void OnWindowIntroComplete()
		{
			base.OnWindowIntroComplete();
			PlayScoreAnimation();
		}

		#endregion

		#region Rewards Group

		private void SetRewardsGroup()
		{
			if (RewardsGroup != null)
			{
				bool hasPvpChest = false;
				if (_results.Drops != null)
				{
					for (int i = 0; i < _results.Drops.Count; i++)
					{
						// Any drop whose ID starts with "pvp_chest_" counts as a chest already
						// won, and the loop stops at the first one.
						if (_results.Drops[i].GetID().StartsWith("pvp_chest_"))
						{
							hasPvpChest = true;
							break;
						}
					}
				}

				// Chests are offered only when none was dropped, the config has at least four
				// active chests and the PVP service is not in training.
				bool pvpChestsAvailable = !hasPvpChest && InventoryManager.Instance.GetPVPChestsConfig().ActiveChests.Count >= 4 && !BELNEZA.Client.ClientManager.Instance.HailPVPService.IsTraining;

				RewardsGroup.Init(_gameType, _results.Drops, pvpChestsAvailable);
			}
		}

		#endregion

		#region Show/Hide Elements
		private void ToggleElements(bool draw = false)
		{
			// Both arrays must be assigned, because a null array throws here. Null entries inside
			// them are skipped.
			for (int i = 0; i < ShowOnDrawObjects.Length; i++)
			{
				if (ShowOnDrawObjects[i] != null)
				{
					ShowOnDrawObjects[i].SetActive(draw);
				}
			}

			for (int i = 0; i < HideOnDrawObjects.Length; i++)
			{
				if (HideOnDrawObjects[i] != null)
				{
					HideOnDrawObjects[i].SetActive(!draw);
				}
			}
		}

		private void DisableRevengeUI()
		{
			if (RevengeButton != null)
			{
				RevengeButton.SetActive(false);
			}
			if (timer != null)
			{
				timer.gameObject.SetActive(false);
			}
		}

		#endregion

		#region ScoreboardAnimation

		public void PlayScoreAnimation()
		{
			// If either score controller is missing, the star step is skipped and the outcome
			// animation plays at once.
			if (Opponent == null || Player == null || Opponent.ScoreController == null || Player.ScoreController == null)
			{
				PlayMatchOutcomeAnimation();
				return;
			}
			// The opponent's stars animate first. The player's stars start in that completion
			// callback, and the outcome animation follows the player's.
			Opponent.ScoreController.SetStarRating(_results.OpponentScore, () =>
			{
				Player.ScoreController.SetStarRating(_results.PlayerScore, () =>
				{
					PlayMatchOutcomeAnimation();
				});
			});
		}

		public void PlayMatchOutcomeAnimation()
		{
			if (_results.GameResult == HailGame.GameResults.PLAYER_WIN && FXWin != null)
			{
				// The win effect plays only for a player win, not for a draw.
				FXWin.PlayEC();
			}
			if (ResultsAnimation != null)
			{
				// PlayRewardsAnimation is passed as the callback, so the rewards intro is chained
				// after the results clip.
				StartCoroutine(ResultsAnimation.PlayWithCallback(ANIM_RESULTS,PlayRewardsAnimation));
			}
		}

		public void PlayRewardsAnimation()
		{
			if (ResultsAnimation != null)
			{
				ResultsAnimation.Play(ANIM_REWARDS_INTRO);
			}
		}
		
		#endregion

		#region UI Callbacks
		private Action _onContinue;
		private global::UI.RevengeOptionsController revengeOptionsController;

		private HailGame.GameTypes								_gameType;

		public void OnClickContinue()
		{
			if (FXWin != null)
			{
				// Stops the win effect before handing control back, in case it is still playing.
				FXWin.StopEC();
			}
			if (_onContinue != null)
			{
				_onContinue();
			}
		}

		private bool DisplayRevengeUI(BattleResults results, HailGame.GameTypes gameType)
		{
			// Revenge is offered only when the match is not async, not one-time, not a draw, and
			// is neither a replay nor spectating.
			return !results.asyncMatch && !results.oneTimeMatch && results.GameResult != HailGame.GameResults.DRAW &&
				   (gameType != HailGame.GameTypes.REPLAY) && (gameType != HailGame.GameTypes.SPECTATE);
		}
		#endregion
	}
}
