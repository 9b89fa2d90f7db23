/*
 * Base for windows. Init stores the close callback and decides from the layer whether an opening
 * sound plays; Start plays it and runs an intro animation when the animator auto-plays. Close runs
 * any outro before notifying.
 */
using UnityEngine;
using BELNEZA.UI.Button;
using BELNEZA.Keystone.UI;
using BELNEZA.Keystone.Components.UI;
using BELNEZA.Keystone.Services;
using BELNEZA.Events;

namespace Hail.UI
{
	public class WindowController : UIMonoBehaviour
	{
		protected System.Action<WindowController> onCloseCallback;

        public bool forceAudioEvent = false;                        // always play audio no matter the layer?
        public string audioEvent_onopen = "ui_popup";
        private bool useAudioEvent = true;                          // calculate if should use. ignore for layers that do not require it

		[SerializeField] protected WindowAnimationController _WindowAnimator;

        public bool TopMostWindow { get; set; } // true if top-most window on stack

		public void Init(System.Action<WindowController> onClose, UILayer layer = UILayer.NUM_UILayer)
		{
			onCloseCallback = onClose;

            // Sound plays only for POPUP or CRITICAL, or when forced, and never with an empty
            // event name, so the default NUM_UILayer plays none unless forced. A window that never
            // passes through Init keeps the true default.
            useAudioEvent = false;
            if (forceAudioEvent || layer == UILayer.POPUP || layer == UILayer.CRITICAL)
            {
                if (string.IsNullOrEmpty(audioEvent_onopen) == false)
                {
                    useAudioEvent = true;
                }
            }
		}

		protected virtual void Awake()
		{

		}

		/// <summary>
		/// Init must run before this for its sound decision and close callback to apply;
		/// WindowsManager calls it right after instantiation.
		/// </summary>
		protected virtual void Start()
		{
            // play audio events if should
            if (useAudioEvent && AudioManager.Instance)
            {
                AudioManager.Instance.PlayFromAudioBank(audioEvent_onopen);
            }

            if (_WindowAnimator != null && _WindowAnimator.AutoPlay)
            {
                _WindowAnimator.StartIntroSequence( OnWindowIntroComplete );
            }
            else
            {
                OnWindowIntroComplete();
            }
		}

		protected virtual void OnWindowIntroComplete()
        {

        }

		public virtual void Refresh()
		{
	
		}

		public virtual void Close()
		{
			// A call to Close() with no arguments binds to this overload rather than the one with
			// the optional callback.
			InternalClose(null);
		}

		public virtual void Close(System.Action onScreenClosed = null)	
		{ 
			InternalClose(onScreenClosed);
		}
	
		private void InternalClose(System.Action onScreenClosed)	
		{ 
			if (_WindowAnimator != null && _WindowAnimator.AutoPlay)
			{
				// With an auto-playing animator both callbacks wait for the outro to finish; the
				// caller's callback always runs before onCloseCallback, which may remove and
				// destroy the window.
				_WindowAnimator.Play(WindowAnimationController.WindowAnims.OUTRO, () => {
					if ( onScreenClosed != null )
					{
						onScreenClosed();
					}

					if(onCloseCallback != null)
					{
						onCloseCallback(this);
					}
				});
			}
			else
			{
				if ( onScreenClosed != null )
				{
					onScreenClosed();
				}

				if(onCloseCallback != null)
				{
					onCloseCallback(this);
				}
			}
		}
	}
}
