using System;
using BELNEZA.Client;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    /// <summary>
    /// Badge cell that shows one guild icon and reports the icon's asset name when clicked.
    /// </summary>
    public class GuildBadgeCell : ScrollViewCell
    {
        [SerializeField] private Image _Icon;

        private Action<string> _onClickBadge;

        private string _iconId;

        #region Public
        public void Init(string iconId, Action<string> onClickBadge)
        {
            _iconId = iconId;
            _onClickBadge = onClickBadge;

            if (_Icon != null)
            {
                // Sprites are loaded by bare name from the GuildIcons folder, so the id must be an
                // asset name, not a path.
                Sprite iconSprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/GuildIcons/" + iconId);
                // If the sprite fails to load, the previous sprite stays, which can leave a
                // recycled cell showing an earlier icon.
                if (iconSprite != null)
                {
                    _Icon.sprite = iconSprite;
                }
            }
        }

        /// <returns> The asset name of this cell's guild badge. Not the full asset path.</returns>
        public string GetIconId()
        {
            return _iconId;
        }

        /// <summary> Invokes the delegate that will select this cell's icon when it's onclick is invoked. </summary>
        public void OnClickBadge()
        {
            if (_onClickBadge != null)
            {
                _onClickBadge(_iconId);
            }
        }
        #endregion
    }
}
