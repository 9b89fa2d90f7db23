/*
 * Fills a guild name label and a guild icon, each only if it is assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;
using TMPro;

namespace Hail.UI
{
	public class GuildInfoWidgetController : UIMonoBehaviour
    {
		[SerializeField]
		Image _GuildIcon;
		[SerializeField]
		TextMeshProUGUI _GuildName;

		/// <summary>
		/// An empty name shows localized no-guild text and the "none" icon. Otherwise the named
		/// icon is loaded, falling back to the default icon when guildIcon is empty or the sprite
		/// fails to load.
		/// </summary>
		public void Set(string guildName, string guildIcon)
		{
			if(string.IsNullOrEmpty(guildName))
			{
				if(_GuildName != null)
				{
					_GuildName.text = LocalizationProvider.Localize("ID_STAT_NO_GUILD");
				}
				if(_GuildIcon != null)
				{
					_GuildIcon.sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/guild_icon_none");
				}
			}
			else
			{
				if(_GuildName != null)
				{
					_GuildName.text = guildName;
				} 
				if(_GuildIcon != null)
				{
					Sprite iconSprite = null;
					if(!string.IsNullOrEmpty(guildIcon))
						iconSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/"+guildIcon);
					if(iconSprite == null)
						iconSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/guild_icon_default");
					_GuildIcon.sprite = iconSprite;
				}
			}
		}
	}
}
