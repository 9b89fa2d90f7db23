/*
 * Fills one info cell from a Config: a localized title, a localized description and an icon
 * sprite. The description and icon each fall back to a fixed tournament entry when the config
 * gives none or the load fails. Each serialized field is optional and is skipped when unassigned.
 */
using UnityEngine;
using TMPro;
using UnityEngine.UI;
using BELNEZA.Keystone.UI;

namespace Hail.UI
{
    public class EventInfoCellController : ScrollViewCell
    {
        [SerializeField]
        private TextMeshProUGUI     _EventInfoTitle;
        [SerializeField]
        private TextMeshProUGUI         _EventInfoText;
        [SerializeField]
        private Image                   _EventInfoImg;

        public class Config
        {
            public string TitleLocID;
            public string ImgPath;
            public string EventLocID;
        }

        /// <summary>
        /// Called by the popup's SetCell for each visible row.
        /// </summary>
        public void Init(Config cellConfig)
        {
            if (_EventInfoTitle != null)
            {
                _EventInfoTitle.text = LocalizationManager.Instance.Localize(cellConfig.TitleLocID);
            }

            if (_EventInfoText != null)
            {
                // A null or empty EventLocID uses the generic tournaments description key rather
                // than localizing an empty id.
                if (!string.IsNullOrEmpty(cellConfig.EventLocID))
                {
                    _EventInfoText.text = LocalizationManager.Instance.Localize(cellConfig.EventLocID);
                }
                else
                {
                    _EventInfoText.text = LocalizationManager.Instance.Localize("ID_FEATURE_DESC_TOURNAMENTS");
                }
            }

            if (_EventInfoImg != null)
            {
                // ImgPath is relative to the common icons folder, e.g. "Tournaments/x" loads
                // "Hail/CommonIcons/Tournaments/x"; a null result switches to the default
                // tournament icon below.
                Sprite img = UIPrefabsManager.LoadSprite("Hail/CommonIcons/" + cellConfig.ImgPath, false);

                if (img != null)
                {
                    _EventInfoImg.sprite = img;
                }
                else
                {
                    img = UIPrefabsManager.LoadSprite("Hail/CommonIcons/Tournaments/pf_icon_tournament_info_01", false);
                    _EventInfoImg.sprite = img;
                }
            }
        }

    }
}
