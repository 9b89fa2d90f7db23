/*
 * Fills one guild list row from a Guild model: name, member count, level, trophies and badge.
 * Tapping the row opens the guild info popup for the same guild. Each UI reference is optional and
 * skipped when unassigned, and Init must run before OnClickGuild so the row has a guild to show.
 */
using BELNEZA.Client.Model;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class GuildCellController : UIMonoBehaviour
    {
        [SerializeField] private Image _GuildIcon;
        [SerializeField] private Text _GuildName;
        [SerializeField] private TextMeshProUGUI _MemberCount;
        [SerializeField] private TextMeshProUGUI _GuildLevel;
        [SerializeField] private TextMeshProUGUI _GuildTrophies;

        Guild _guild;

        public void Init(Guild guild)
        {
            _guild = guild;

            if (_GuildName != null)
            {
                _GuildName.text = _guild.Name;
            }

            if (_MemberCount != null)
            {
                // Shows current over maximum members, for example 12 of 30 gives 12/30.
                _MemberCount.text = _guild.TotalUsers + "/" + _guild.MaxUsers;
            }

            if (_GuildLevel != null)
            {
                _GuildLevel.text = _guild.Level.ToString();
            }

            if (_GuildTrophies != null)
            {
                _GuildTrophies.text = _guild.Trophies;
            }

            if (_GuildIcon != null)
            {
                Sprite iconSprite = null;
                // A guild with no icon set shows the guild_icon_none sprite.
                if (string.IsNullOrEmpty(_guild.Icon))
                {
                    iconSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/guild_icon_none");
                }
                else
                {
                    iconSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/" + _guild.Icon);
                }

                // If the sprite fails to load, the image keeps its previous sprite.
                if (iconSprite != null)
                {
                    _GuildIcon.sprite = iconSprite;
                }
            }
        }

        public void OnClickGuild()
        {
            GuildInfoPopupController guildInfoPopup = WindowsManager.Open<GuildInfoPopupController>("Hail/2.0_MainHub/Guilds/6.6_GuildInfo", UILayer.POPUP);
            if (guildInfoPopup != null)
            {
                // The popup receives the same Guild object this row was built from.
                guildInfoPopup.Init(_guild);
            }
        }
    }
}
