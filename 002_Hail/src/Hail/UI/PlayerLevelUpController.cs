/*
 * Runs the level-up window. Init shows the old level and the old-level stats of the first two
 * equipped towers, prepares the new level's rewards, sends analytics and starts AnimateRoutine.
 * The routine plays the king tower animation and stat reveal, then the arena ones, then the
 * rewards animation when drops exist. ChangeText switches the label to the new level. The close
 * button stays non-interactable until the window intro completes, and PLAYER_LEVEL_UP and
 * ON_PLAYER_LEVEL_UP_DESTROYED are broadcast on Init and on destruction.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using com.adjust.sdk;
using Facebook.Unity;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Events;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UI;

namespace Hail.UI
{
	public class PlayerLevelUpController : WindowController
	{
		/// <summary>
		/// OldLevel is displayed first, and NewLevel is displayed after ChangeText runs.
		/// </summary>
		public class Config
		{
			public int OldLevel;
			public int NewLevel;
		}

		#region Inspector Fields
		[SerializeField] private TextMeshProUGUI _LevelText;
		[SerializeField] private ButtonBaseController _CloseButton;
		[SerializeField] private ButtonBaseController _ClaimButton;

		[SerializeField] private float _SequenceStartDelay = 0.5f;

		[SerializeField] private Animation _KingTowerGroup;
		[SerializeField] private Animation _ArenaTowerGroup;

		[SerializeField] private StatsDisplayController _StatsDisplayKing;
		[SerializeField] private StatsDisplayController _StatsDisplayArena;

		[SerializeField] private TextMeshProUGUI _ArenaTowerName;

		[SerializeField] private RewardGroupController _Rewards;
		[SerializeField] private Animation _RewardsAnimation;
		#endregion

		private int _newLevel;

		private System.Action<Vector3> _startRewardSequence;


		public void Init(Config levelUpConfig, System.Action<Vector3> startRewardSequence)
		{
			// A null config returns before anything else runs, including the PLAYER_LEVEL_UP
			// broadcast.
			if(levelUpConfig == null)
			{
				return;
			}
			_startRewardSequence = startRewardSequence;
			GameEventsManager.Instance.BroadcastMessage("PLAYER_LEVEL_UP");
				          
			_newLevel = levelUpConfig.NewLevel;
			global::UI.TMProExtension.Text(_LevelText, levelUpConfig.OldLevel.ToString());
	        
	        _CloseButton.Interactable = false;

			bool showRewards = false;
			// Rewards come from the PlayerExperience entry keyed by the new level. No entry, or an
			// empty drop list, leaves showRewards false.
			PlayerExperienceData data = GamedataManager.Instance.Gamedata.PlayerExperience.FindByPK(levelUpConfig.NewLevel);
			if(data != null)
			{
				List<ProductDrop> levelDrops = data.GetLevelDrops();
				if(levelDrops != null && levelDrops.Count > 0)
				{
					_Rewards.Init(levelDrops.Cast<IConsumable>().ToList());
					showRewards = true;
				}
			}

			if(_CloseButton != null)
			{
				_CloseButton.gameObject.SetActive(true);
			}
			if(_ClaimButton != null)
			{
				_ClaimButton.gameObject.SetActive(false);
			}
			
	        // SetUI runs before the coroutine, so the displays already hold old-level stats when
	        // AnimatsStatsIn plays.
	        SetUI(levelUpConfig.OldLevel);
			StartCoroutine(AnimateRoutine(levelUpConfig.OldLevel, showRewards));

			#region Adjust Track Events

			string achievedEventToken = string.Empty;
			// Only levels 2 through 5 map to an Adjust event token. Any other level sends nothing
			// to Adjust.
			switch(_newLevel)
			{
				case 2:
					achievedEventToken = "LEVEL_2_EVENT_TOKEN";
					break;
				case 3:
					achievedEventToken = "LEVEL_3_EVENT_TOKEN";
					break;
				case 4:
					achievedEventToken = "LEVEL_4_EVENT_TOKEN";
					break;
				case 5:
					achievedEventToken = "LEVEL_5_EVENT_TOKEN";
					break;
			}

			if (!string.IsNullOrEmpty(achievedEventToken))
			{
				var adjEvent = new AdjustEvent(achievedEventToken);
				Adjust.trackEvent(adjEvent);
			}

			#endregion

			// The Facebook event is skipped when the SDK is not initialized. Otherwise it is sent
			// for every level, with the level as both the value and the fb_level parameter.
			if (FB.IsInitialized)
			{
				Dictionary<string, object> eventParameters = new Dictionary<string, object>();
				eventParameters["fb_level"] = _newLevel.ToString();
				FB.LogAppEvent("fb_mobile_level_achieved", _newLevel, eventParameters);
			}
		}

		private void SetUI(int oldLevel)
		{
			List<UserCard> cards = CardManager.Instance.GetEquippedTowers();
			// Needs at least two equipped towers. Index 0 is used as the king tower and index 1 as
			// the arena tower.
			if(cards.Count < 2)
			{
				return;
			}

			UserCard king = cards[0];
			UserCard arena = cards[1];
			


			if(king != null && _StatsDisplayKing != null)
			{
				_StatsDisplayKing.SetStats(king.Model, oldLevel, StatInfoUtility.StatsDisplayType.ALL, true, true, true);
			}

			if(arena != null)
			{
				if(_ArenaTowerName != null)
				{
					_ArenaTowerName.text = arena.Model.GetLocalizedName();
				}
				if(_StatsDisplayArena != null)
				{
					_StatsDisplayArena.SetStats(arena.Model, oldLevel, StatInfoUtility.StatsDisplayType.ALL, true, true, true);
				}
			}

		}

		private IEnumerator AnimateRoutine(int oldLevel, bool showRewards)
		{
			// Order: start delay, king group animation, king stats reveal, arena group and stats,
			// then rewards. Each wait loop yields one frame at a time until the matching callback
			// clears the shared wait flag.
			yield return new WaitForSeconds(_SequenceStartDelay);

			#region King Tower
			bool wait = false;
			if(_KingTowerGroup != null)
			{
				wait = true;
				StartCoroutine(_KingTowerGroup.PlayWithCallback(() =>
				{
					wait = false;
				}));
			}

			// Passes at once when _KingTowerGroup is null, because wait is still false.
			while (wait)
			{
				yield return null;
			}

			if(_StatsDisplayKing != null)
			{
				wait = true;
				_StatsDisplayKing.AnimatsStatsIn(() =>
				{ 
					wait = false;
				}, true, true, true);

				while (wait)
				{
					yield return null;
				}
			}
			#endregion

			#region Arena Tower
			if(_ArenaTowerGroup != null)
			{
				wait = true;
				StartCoroutine(_ArenaTowerGroup.PlayWithCallback(() =>
				{ 
					wait = false;
				}));
			}

			// The arena group animation has no wait loop of its own. The loop below waits on the
			// arena stats reveal.
			if(_StatsDisplayArena != null)
			{
				wait = true;
				_StatsDisplayArena.AnimatsStatsIn(() =>
				{
					wait = false;
				}, true, true, true);

				while (wait)
				{
					yield return null;
				}
			}

			#endregion


			// The rewards animation plays only when Init found level drops.
			if(showRewards)
			{
				if(_RewardsAnimation != null)
				{
					_RewardsAnimation.Play();
				}
			}
		}

		public void StartStatsAnimation()
		{
			if(_StatsDisplayKing != null)
			{
				// Reveals stats with no completion callback and with the last flag false, unlike
				// the true passed in AnimateRoutine.
				_StatsDisplayKing.AnimatsStatsIn(null, true, true, false);
			}

			if(_StatsDisplayArena != null)
			{
				_StatsDisplayArena.AnimatsStatsIn(null, true, true, false);
			}
		}

		public override void Close()
		{
			base.Close();
		}

		private void OnDestroy()
		{
			GameEventsManager.Instance.BroadcastMessage("ON_PLAYER_LEVEL_UP_DESTROYED");
		}

		#region Animation Callbacks
		/// <summary>
		/// Listed as an animation callback. It switches the label from the old level to the new
		/// one.
		/// </summary>
		public void ChangeText()
		{
			global::UI.TMProExtension.Text(_LevelText, _newLevel.ToString());
		}
		#endregion

		protected override void OnWindowIntroComplete ()
	    {
	        base.OnWindowIntroComplete ();

	        // The buttons become clickable only after the intro, undoing the Interactable = false
	        // set in Init.
	        _CloseButton.Interactable = true;
			_ClaimButton.Interactable = true;
	    }


	}
}
