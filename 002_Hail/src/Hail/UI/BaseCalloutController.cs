/*
 * Shows one callout label that plays its Animation once and then takes itself down. PlayAndClose
 * stores the completion action and starts the animation. When the animation ends, or earlier when
 * ForceComplete is called, CompleteCallout stops coroutines and removes the object from the
 * canvas. It then clears GlobalCalloutsController.CurrentCallout if that still points here, and
 * runs the stored action.
 */
using System;
using BELNEZA.Keystone;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class BaseCalloutController : MonoBehaviour
    {
        public bool _AllowMultiple;

        [SerializeField] private Animation _Animation;
        [SerializeField] private TextMeshProUGUI _Text;

        /// <summary>
        /// Reading falls back to an empty string and writing does nothing when no text component is
        /// assigned; TextColor does the same with white.
        /// </summary>
        public string Text
        {
            get
            {
                return _Text != null ? _Text.text : string.Empty;
            }
            set
            {
                if (_Text != null)
                {
                    _Text.text = value;
                }
            }
        }

        public Color TextColor {
            get
            {
                return _Text != null ? _Text.color : Color.white;
            }
            set
            {
                if (_Text != null)
                {
                    _Text.color = value;
                }
            }
        }

        private RectTransform _rectTransform;

        public RectTransform RectTransform
        {
            get
            {
                if (_rectTransform == null)
                {
                    _rectTransform = GetComponent<RectTransform>();
                }
                return _rectTransform;
            }
        }

        private Action _onComplete;

        public void PlayAndClose(Action onComplete)
        {
            _onComplete = onComplete;
            StartCoroutine(_Animation.PlayWithCallback(() => CompleteCallout()));
        }

        public void ForceComplete()
        {
            CompleteCallout();
        }

        private void CompleteCallout()
        {
            // Stopping coroutines first means an early ForceComplete ends the animation coroutine,
            // so its end callback cannot run CompleteCallout a second time.
            StopAllCoroutines();
            WindowsManager.RemoveFromCanvas(gameObject);

            if (GlobalCalloutsController.CurrentCallout == this)
            {
                GlobalCalloutsController.CurrentCallout = null;
            }

            if (_onComplete != null)
            {
                _onComplete();
            }
        }
    }
}
