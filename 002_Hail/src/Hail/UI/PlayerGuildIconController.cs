/*
 * Shows the local user's guild icon on the Image of this object. It sets the icon on enable and
 * again on the guild-change and check-icon events.
 */
using UnityEngine.UI;
using BELNEZA.Client;
using BELNEZA.Keystone.Services;
using BELNEZA.Events;
using UnityEngine;
using BELNEZA.Client.Model;

namespace Hail.UI
{
	public class PlayerGuildIconController : MonoBehaviour
	{
		/// <summary>
		/// Taken from the same object in Awake, and null-checked before each assignment.
		/// </summary>
		private Image Icon;

		public PlayerGuildIconController()
		{}
		
		private void Awake()
		{
			Icon = GetComponent<Image>();
		}
		
		private void OnEnable()
		{
			SetIcon();
			GameEventsManager.Instance.RegisterListener(GameEvents.ON_GUILD_PLAYER_GUILD_CHANGE, SetIcon);
			GameEventsManager.Instance.RegisterListener(GameEvents.ON_GUILD_CHECK_ICON, SetIcon);
		}
		
		private void OnDisable()
		{
			GameEventsManager.Instance.UnregisterListener(GameEvents.ON_GUILD_PLAYER_GUILD_CHANGE, SetIcon);
			GameEventsManager.Instance.UnregisterListener(GameEvents.ON_GUILD_CHECK_ICON, SetIcon);
		}
		
		private void SetIcon()
		{
			// Without a client manager, the current sprite is kept.
			if(ClientManager.Instance == null)
			{
				return;
			}

			string guildIconImage = ClientManager.Instance.UserStat.GuildIcon;
			if(string.IsNullOrEmpty(guildIconImage))
			{
				// No icon name means the user has no guild, so the none sprite is shown.
				if(Icon != null)
				{
					Icon.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/guild_icon_none", false, false, false);
				}
			}
			else
			{
				if(Icon != null)
				{
					Sprite iconSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/" + guildIconImage, false, false, false);
					// When no sprite exists for the stored name, the default guild icon is used
					// instead.
					if(iconSprite == null)
					{
						iconSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/guild_icon_default", false, false, false);
					}
					Icon.sprite = iconSprite;
				}
			}
		}
	}
}
