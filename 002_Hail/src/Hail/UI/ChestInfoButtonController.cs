/*
 * Shows one chest entry with its image, total card count and localized name, and opens a chest
 * info tooltip when clicked. Init must run before OnClick, which reads the stored config.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using Facebook.Unity;
using BELNEZA.Keystone.Services;
using BELNEZA.Keystone.UI;
using DG.Tweening;
using TMPro;
using BELNEZA.Client;
using BELNEZA.Events;

namespace Hail.UI
{
	public class ChestInfoButtonController : UIMonoBehaviour
    {
        public class Config
        {
            public int League;
            public string NameLoc;
            public string Image;
            public ChestData Contents;
		}

        [SerializeField] private Image _Image;
        [SerializeField] private TextMeshProUGUI _AmountText;
        [SerializeField] private TextMeshProUGUI _NameText;

        [SerializeField] private Transform _TooltipOrigin;

        private ChestInfoTooltipController _openCallout;
        private Config _config;

		public void Init(Config config)
		{
            _config = config;
            
            if (_Image != null )
            {
                // The sprite is looked up in the global atlas first; if it is missing there, it is
                // loaded by the same name from Hail/CommonIcons.
                Sprite sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", config.Image);
                if (sprite == null)
				{
                    sprite = UIPrefabsManager.LoadSprite("Hail/CommonIcons/" + config.Image);
                }
                _Image.sprite = sprite;
            }

            if (_AmountText != null && config != null && config.Contents != null)
            {
                _AmountText.text = config.Contents.TotalCards.ToString();
            }

            if (_NameText != null)
            {
                _NameText.text = LocalizationProvider.Localize(_config.NameLoc);
            }
        }

        public void OnClick()
        {
            // The tooltip is anchored at _TooltipOrigin when that is set, otherwise at this
            // button.
            Vector3 position = _TooltipOrigin != null ? _TooltipOrigin.position : transform.position;
            // The first argument joins the image name and the league number, so image chest_a in
            // league 2 gives chest_a2.
            ChestInfoTooltipController.OpenChestInfoTooltip(_config.Image + _config.League, _config.Contents, position, UILayer.DIALOGUE);
        }
	}
}
