/*
 * A bottom bar button that reports its index through the callback set in Init. It can show a
 * highlight and an atlas sprite, and a tooltip placed at the notification marker or, without one,
 * at the button itself.
 */
using System;
using BELNEZA.Keystone.UI;
using UI;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class GlobalBottomBarButtonController : ButtonBaseController
    {
        [SerializeField] private UIImage ButtonImage;
        [SerializeField] private GameObject Highlight;
        [SerializeField] private GameObject Notification;

        private int _index;
        private Action<int> _onClick;

        private GlobalTooltipController _tooltip;

        private void Start()
        {
            onClick.AddListener(OnClick);
        }

        public void Init(int index, Action<int> onClick)
        {
            _index = index;
            _onClick = onClick;
        }

        public void SetImage(string spritePath)
        {
            ButtonImage.sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", spritePath);
        }

        public void SetHighlight(bool on)
        {
            if (Highlight != null)
            {
                Highlight.SetActive(on);
            }
        }

        public void ShowTooltip(bool on, string text)
        {
            // Each call loads a new tooltip instance and keeps only the latest in _tooltip, which
            // OnClick closes.
            _tooltip = UIPrefabsManager.Load<GlobalTooltipController>("Hail/Tooltips/BottomBarTooltip");
            if (_tooltip != null)
            {
                _tooltip.YOffset = 40;
                _tooltip.Init(text);
                GlobalTooltipController.ShowStaticTooltip(_tooltip, Notification == null ? transform.position : Notification.transform.position, UILayer.OVERLAY);
            }
        }

        /// <summary>
        /// A click first closes any open tooltip and clears the highlight; a button already in the
        /// SELECTED state stops there, so pressing it again does not call back.
        /// </summary>
        public void OnClick()
        {
            if (_tooltip != null)
            {
                GlobalTooltipController.CloseTooltip(_tooltip);
                _tooltip = null;
            }

            SetHighlight(false);

            if (state == ButtonState.SELECTED)
            {
                return;
            }

            if (_onClick != null)
            {
                _onClick(_index);
            }
        }
    }
}
