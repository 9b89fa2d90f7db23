/*
 * Displays a guild's details in whichever text, image and progress-bar widgets are assigned, and
 * skips any that are left empty. Init stores the guild and renders it. The same render runs again
 * on each guild-XP update event, which is registered in Start and removed in OnDestroy, so the
 * view stays subscribed even while disabled. The XP section shows either a max-level label with a
 * full bar or the progress toward the next level's requirement.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Client.Model;
using BELNEZA.Client.Gamedata;
using TMPro;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;

namespace Hail.UI
{
	public class GuildInfoGroupController : UIMonoBehaviour
	{
		// References
		[SerializeField] private Text _Name;
		[SerializeField] private Image _Icon;
		[SerializeField] private TextMeshProUGUI _Level;
		[SerializeField] private Text _Description;
		[SerializeField] private TextMeshProUGUI _Score;
		[SerializeField] private TextMeshProUGUI _DonationsPerWeek;
		[SerializeField] private TextMeshProUGUI _Type;
		[SerializeField] private TextMeshProUGUI _RequiredTrophies;
		[SerializeField] private TextMeshProUGUI _Location;
		[SerializeField] private TextMeshProUGUI _ClanTag;
		[SerializeField] private TextMeshProUGUI _Members;
		[SerializeField] private TextMeshProUGUI _OnlineUsers;
		[SerializeField] private TextMeshProUGUI _XpProgress;
		[SerializeField] private ProgressBarController _XpProgressBar;

		private Guild _guild;

		private void Start()
		{
			// Until Init has run, these event-driven refreshes stop at the null-guild check.
			GameEventsManager.Instance.RegisterListener( "ON_GUILD_XP_UPDATE", UpdateView);
		}

		public void Init(Guild guild)
		{
			_guild = guild;
			UpdateView();
		}

		private void UpdateView()
		{
			if (_guild == null)
			{
				return;
			}

			if (_Name != null)
			{
				_Name.text = _guild.Name;
			}
			if( _Level != null )
			{
				_Level.text = _guild.Level.ToString();
			}
			if (_Description != null)
			{
				_Description.text = _guild.Message;
			}
			if (_Score != null)
			{
				_Score.text = _guild.Trophies;
			}
			if (_Type != null)
			{
				_Type.text = LocalizationManager.Instance.Localize("ID_GUILD_TYPE_"+_guild.GuildType.ToString());
			}
			if (_Location != null)
			{
				_Location.text = _guild.GetLocalizedRegion();
			}
			if (_Members != null)
			{
				_Members.text = _guild.TotalUsers + "/" + _guild.MaxUsers;
			}
			if (_RequiredTrophies != null)
			{
				_RequiredTrophies.text = _guild.MinPoints.ToString();
			}
            if (_DonationsPerWeek != null)
            {
                _DonationsPerWeek.text = _guild.WeeklyDonations.ToString();
            }
            if (_OnlineUsers != null)
			{
				_OnlineUsers.text = string.Format(LocalizationProvider.Localize("ID_ONLINE_COUNT"), _guild.OnlineUsers, _guild.TotalUsers);
			}
			if (_Icon != null)
			{
				Sprite icon = null;
				// A guild with no icon id uses the dedicated "none" badge. If loading either
				// sprite fails, the current image is left in place.
				if (string.IsNullOrEmpty(_guild.Icon))
				{
					icon = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/guild_icon_none");
				}
				else
				{
					icon = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/" + _guild.Icon);
				}
				if (icon != null)
				{
					_Icon.sprite = icon;
				}
			}

			// At or above the configured maximum level there is no next level to measure against,
			// so the bar is shown full.
			if(_guild.Level >= GamedataProvider.Gamedata.GuildExperience.GetMaxLevel())
			{
                if (_XpProgress != null)
			    {
				    _XpProgress.text = LocalizationProvider.Localize("ID_TOPBAR_MAX_LEVEL");
			    }
			    if (_XpProgressBar != null)
			    {
				    _XpProgressBar.Set(1f, string.Empty);
				}
			}
			else
			{
				// Progress is measured against the next level's requirement: at level 3 with 250
				// XP and 1000 required for level 4, the text reads "250/1000" and the bar is 0.25
				// full.
				BELNEZA.Client.Gamedata.GuildExperienceData data = GamedataProvider.Gamedata.GuildExperience.FindByLevel( _guild.Level + 1);
				// With no data for the next level the method stops here. The XP widgets stay
				// unchanged, while the fields above have already been updated.
				if( data == null ) 
				{
					return;
				}
				if (_XpProgress != null)
				{
					_XpProgress.text = string.Format( "{0}/{1}", _guild.Xp, data.ExpRequired );
				}
				if (_XpProgressBar != null)
				{
					_XpProgressBar.Set( (float)_guild.Xp / (float)data.ExpRequired, string.Empty);
				}
			}

		}

		private void OnDestroy()
		{
			GameEventsManager.Instance.UnregisterListener( "ON_GUILD_XP_UPDATE", UpdateView);
		}

	}
}
