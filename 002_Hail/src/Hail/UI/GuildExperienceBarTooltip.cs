/*
 * Pops up a guild XP bar while the chat tab is shown and animates it from the last known XP to new
 * values. XP arrives from two events: the guild-XP update, which reads the current guild, and the
 * while-away event, which carries a Config with old and new values. A gain is shown only when the
 * requirement is positive, the XP has risen and the level is unchanged, and each shown gain gets a
 * "+amount" callout. The first gain plays the in-animation and then the bar fill. Gains that
 * arrive while the bar is visible are queued and played in order, and the bar hides once the queue
 * is empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BELNEZA.Events;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;

namespace Hail.UI
{
	public class GuildExperienceBarTooltip : MonoBehaviour
	{
		/// <summary>
		/// Payload of the while-away event: the XP before and after, plus the level and the XP it
		/// requires.
		/// </summary>
		public class Config
		{
			public int PreviousXp;
			public int CurrentLevel;
			public int CurrentXp;
			public int CurrentRequired;
		}

		// CONSTANTS
		private const string ANIM_CLIP_IN = "GlobalPopupIn";
		private const string ANIM_CLIP_OUT = "GlobalPopupOut";

		// REFERENCE
		[SerializeField] private Animation _Animation;
        [SerializeField] private ProgressBarController _ProgressBar;

		private int _previousLevel;
		private int _previousXp;
		/// <summary>
		/// With this starting value of 1, the positive-requirement check in ShouldShow passes for
		/// live updates even before Set has run; with 0, every update would be ignored until then.
		/// </summary>
		private int _previousRequired = 1;
        private bool _on;

		/// <summary>
		/// Target XP values that arrived while an animation was playing; each one is animated in
		/// turn after the current animation finishes.
		/// </summary>
		private Queue<int> _animateToNumber = new Queue<int>();

		[SerializeField] private UIFXController _FxTarget;

		//We need to know what the previous Level was to know if the bar maxed out when we update
		//so we need to Set the previous level before the total scrollbar animation plays
		public void Set(int currentXp, int targetXp, int currentLevel)
		{
			_previousLevel = currentLevel;
			InternalSetBar(currentXp, targetXp);
		}

		private bool ShouldShow(int currentRequired, int currentXp, int previousXp, int currentLevel, int previousLevel)
		{
			MainHubController.HubScreens screenType = WindowsManager.GetLayerComponent<MainHubController>(UILayer.SCREEN).GetCurrentTabType();
			// The level check compares against the stored level, so a level-up suppresses both the
			// callout and the bar animation.
			return screenType == MainHubController.HubScreens.Chat && currentRequired > 0 && currentXp > previousXp && currentLevel == _previousLevel;
		}

		private void OnEnable()
		{
			GameEventsManager.Instance.RegisterListener("ON_GUILD_XP_UPDATE", OnGuildXpUpdate);
			GameEventsManager.Instance.RegisterListener("ON_GUILD_XP_UPDATED_WHILE_AWAY", OnXpUpdatedWhileAway);
		}

		private void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener("ON_GUILD_XP_UPDATE", OnGuildXpUpdate);
			GameEventsManager.Instance.UnregisterListener("ON_GUILD_XP_UPDATED_WHILE_AWAY", OnXpUpdatedWhileAway);
		}

		private void OnXpUpdatedWhileAway(object obj)
		{
			Config cfg = (Config)obj;
			if (cfg == null) //cofig is null
			{
				return;
			}

			if (ShouldShow(cfg.CurrentRequired, cfg.CurrentXp, cfg.PreviousXp, cfg.CurrentLevel, _previousLevel))
			{
				// The bar is reset to the old XP first so the animation starts from there. For
				// PreviousXp 40, CurrentXp 55 and CurrentRequired 100, the callout shows "+15" and
				// the bar runs from 40 to 55.
				Set(cfg.PreviousXp, cfg.CurrentRequired, cfg.CurrentLevel);
				GlobalCalloutsController.ShowCallout(
					"+" + (cfg.CurrentXp - cfg.PreviousXp), 
					global::UI.UIColorsHelper.GetCurrencyColor(BELNEZA.Client.Consumables.Types.TeamXP, Color.white), 
					transform.position, 
					 "Hail/0.0_Global/CurrencyTextCallout");
				UpdateXpBar(cfg.CurrentXp);
			}
		}

		private void OnGuildXpUpdate()
		{
			int currentXp = GuildTabController.CurrentGuild.Xp;
			int currentLevel = GuildTabController.CurrentGuild.Level;
			if (ShouldShow(_previousRequired, currentXp, _previousXp, currentLevel, _previousLevel)) {
				GlobalCalloutsController.ShowCallout(
					"+" + (currentXp - _previousXp),
					global::UI.UIColorsHelper.GetCurrencyColor(BELNEZA.Client.Consumables.Types.TeamXP, Color.white),
					transform.position,
					 "Hail/0.0_Global/CurrencyTextCallout");
				UpdateXpBar(currentXp);
			}
		}

		/// <summary>
		/// The fill fraction is XP over target: 30 of 120 gives 0.25 with the text "30/120". A
		/// target of zero or less gives an empty bar instead of a division by zero.
		/// </summary>
		private void InternalSetBar(int currentXp, int targetXp)
		{
			float percentage = 0;
			if (targetXp > 0)
			{
				percentage = (float)currentXp / targetXp;
			}
			_ProgressBar.Set(percentage, currentXp + "/" + targetXp);
			_previousXp = currentXp;
			_previousRequired = targetXp;
		}

		private void UpdateXpBar(int newXp)
		{
			// Captured before _previousXp is overwritten below, because the lambda runs only after
			// the in-animation and would otherwise read the new value.
			int tmpPreviousXp = _previousXp;
			//if the root is not on, turn it on and run the Set
			if (!_on)
			{
				ToggleVisibility(true, () =>
				{
					AnimateBarToTarget(tmpPreviousXp, newXp, _previousRequired);
				});
			}
			else
			{
				//if the bar is already on, Set values to animate to it
				_animateToNumber.Enqueue(newXp);
			}
			// Updated immediately, even while values are still queued, so the next event's
			// "+amount" is measured from the latest XP rather than from what the bar currently
			// shows.
			_previousXp = newXp;
		}

		private void AnimateBarToTarget(int previous, int target, int required)
		{
			_ProgressBar.AnimateWithText(previous, target, required, () =>
			{
				OnAnimateToTargetComplete(target);
			});
		}

		private void OnAnimateToTargetComplete(int target)
		{
			// Set makes _previousXp equal to the finished target, so the next queued value
			// animates on from where this one stopped.
			Set(target, _previousRequired, _previousLevel);
			if (_animateToNumber.Count > 0)
			{
				AnimateBarToTarget(_previousXp, _animateToNumber.Dequeue(), _previousRequired);
			}
			else
			{
				ToggleVisibility(false);
			}
		}

		/// <summary>
		/// onComplete runs only through the animation callback, so with no Animation assigned the
		/// visibility flag still changes but the callback never runs.
		/// </summary>
		public void ToggleVisibility(bool on, Action onComplete = null)
		{
			if (on)
			{
				_on = true;
				if (_Animation != null)
				{
					_Animation.Stop();
					StartCoroutine(_Animation.PlayWithCallback(ANIM_CLIP_IN, () =>
					{
						if (onComplete != null)
						{
							onComplete();
						}
					}));
				}
			}
			else
			{
				_on = false;
				if (_Animation != null)
				{
					_Animation.Stop();
					StartCoroutine(_Animation.PlayWithCallback(ANIM_CLIP_OUT, () =>
					{
						if (onComplete != null)
						{
							onComplete();
						}
					}));
				}
			}
		}
	}
}
