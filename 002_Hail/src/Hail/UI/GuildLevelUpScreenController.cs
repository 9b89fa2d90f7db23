/*
 * Plays the guild level-up screen: it shows the guild name, badge and previous level, adds one
 * widget per perk unlocked at the new level, then animates those widgets. StartStatsAnimation and
 * ChangeText are public steps called from outside. The close button appears, and Close starts
 * working, only after the stats animation finishes.
 */
using System;
using System.Collections.Generic;
using UnityEngine.UI;
using TMPro;
using BELNEZA.Keystone.UI;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone;
using UnityEngine;

namespace Hail.UI
{
	public class GuildLevelUpScreenController : WindowController
	{
		public const string PREFAB = Constants.GUILD_LEVEL_UP_POPUP_PREFAB;

		[SerializeField]
		private Animation _Animation;

		[SerializeField]
		private TextMeshProUGUI _GuildNameText;

		[SerializeField]
		private Image _BadgeIcon;

		[SerializeField]
		private TextMeshProUGUI _LevelText;

		[SerializeField]
		private ButtonBaseController _CloseButton;

		[SerializeField]
		private StatsAnimationController _StatsDisplay;

		private const string CLIP_LEVEL_UP_INTRO = "";

		private bool _levelUpComplete;

		private System.Action _onComplete;

		private PerksManager.GuildPerks _unlockedPerks;

		private int _newLevel;

		private System.Collections.Generic.List<StatWidgetBaseController> perks = new System.Collections.Generic.List<StatWidgetBaseController>();

		/// <summary>
		/// Creates and registers a shared PerksManager on first use, so later reads and other
		/// screens get the same instance.
		/// </summary>
		private PerksManager _PerksManager
		{
			get
			{
				if (!ServiceLocator.IsRegistered<PerksManager>())
				{
					ServiceLocator.Register<PerksManager>(new PerksManager(GamedataProvider));
				}
				return ServiceLocator.Get<PerksManager>();
			}
		}

		public void Init(Guild guild, int previousLevel, System.Action onAnimationsComplete = null)
		{
			_levelUpComplete = false;
			_onComplete = onAnimationsComplete;
			// Perks come from guild.Level, the new level, while the level text starts from
			// previousLevel.
			_unlockedPerks = _PerksManager.GetPerksForLevel(guild.Level);
			_CloseButton.gameObject.SetActive(false);
			SetUI(guild, previousLevel);
		}

		private void SetUI(Guild guild, int previousLevel)
		{
			_newLevel = guild.Level;
			if (_LevelText != null)
			{
				// Shows the old level first; ChangeText later replaces it with _newLevel.
				_LevelText.text = previousLevel.ToString();
			}
			if (_GuildNameText != null)
			{
				_GuildNameText.text = guild.Name;
			}
			if (_BadgeIcon != null)
			{
				Sprite sprite = null;
				// A guild with no icon name gets the "none" badge; a sprite that fails to load
				// leaves the current badge unchanged.
				if (string.IsNullOrEmpty(guild.Icon))
				{
					sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/guild_icon_none", false, false, false);
				}
				else
				{
					sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/" + guild.Icon, false, false, false);
				}
				if (sprite != null)
				{
					_BadgeIcon.sprite = sprite;
				}
			}
			List<string> descriptions = _unlockedPerks.GetDescriptions();
			for (int i = 0; i < descriptions.Count; i++)
			{
				AddPerkDescription(descriptions[i]);
			}
		}

		private void AddPerkDescription(string description)
		{
			GuildPerkWidgetController guildPerkWidgetController = UIPrefabsManager.Load<GuildPerkWidgetController>("Hail/2.0_MainHub/Guilds/GuildLevelUpPerkWidget", false, false, false);
			guildPerkWidgetController.Init(false, description);
			// Parented under the stats display without keeping world position, and also kept in
			// perks for the animation.
			guildPerkWidgetController.transform.SetParent(_StatsDisplay.transform, false);
			perks.Add(guildPerkWidgetController);
		}

		public void StartStatsAnimation()
		{
			// When the animation ends, the close button appears and Close is unlocked.
			_StatsDisplay.AnimateStatList(perks, true, delegate
			{
				_CloseButton.gameObject.SetActive(true);
				_levelUpComplete = true;
			});
		}

		public void ChangeText()
		{
			global::UI.TMProExtension.Text(_LevelText, _newLevel.ToString());
		}

		/// <summary>
		/// Ignores close requests until the level-up animation has completed.
		/// </summary>
		public override void Close()
		{
			if (!_levelUpComplete)
			{
				return;
			}
			base.Close();
		}
	}
}
