/*
 * Shows counters on four overlay buttons for guild chat and passes their clicks on to whatever
 * object is assigned to Delegate. Each Show method hides its button when the count is zero or
 * negative. Otherwise it activates the button and labels it with the count. The lower new-messages
 * button serves two modes: ShowNewMessagesDown wires it to the new-messages handler, and
 * ToggleScrollDown rewires it to the scroll-down handler with a different label, so whichever ran
 * last decides what a click does. Delegate must be assigned before any button is clicked, because
 * each click handler calls it directly.
 */
using System;
using UnityEngine;
using BELNEZA.Events;
using BELNEZA.Keystone.UI;

namespace Hail.UI
{
	public class GuildChatOverlayController : UIMonoBehaviour
	{
		/// <summary>
		/// Receiver for overlay clicks; the controller only relays each button press to one of
		/// these methods and keeps no chat state of its own.
		/// </summary>
		public interface IGuildChatOverlayDelegate
		{
			void OnClickDonationsUp();
			void OnClickDonationsDown();
			void OnClickNewMessagesUp();
			void OnClickNewMessagesDown();
			void OnClickScrollDown();
		}

		public IGuildChatOverlayDelegate Delegate { get; set; }

		// Reference
		[SerializeField] private ButtonBaseController _DonationsUp;
		[SerializeField] private ButtonBaseController _DonationsDown;
		[SerializeField] private ButtonBaseController _NewMessagesUp;
		[SerializeField] private ButtonBaseController _NewMessagesDown;

		/// <summary>
		/// Listeners are attached once here. A button left unassigned in the inspector is skipped,
		/// and every later method that touches a button null-checks it the same way.
		/// </summary>
		public void Awake()
		{
			if (_DonationsUp != null)
			{
				_DonationsUp.onClick.AddListener(OnClickDonationUp);
			}
			if (_DonationsDown != null)
			{
				_DonationsDown.onClick.AddListener(OnClickDonationDown);
			}
			if (_NewMessagesUp != null)
			{
				_NewMessagesUp.onClick.AddListener(OnClickNewMessagesUp);
			}
			if (_NewMessagesDown != null)
			{
				_NewMessagesDown.onClick.AddListener(OnClickNewMessagesDown);
			}
		}

		public void ShowDonationsUp(int count)
		{
			if (count > 0)
			{
				if (_DonationsUp != null)
				{
					_DonationsUp.gameObject.SetActive(true);
					_DonationsUp.SetState(ButtonState.ACTIVE);
					_DonationsUp.SetText(count.ToString());
				}
			}
			else
			{
				if (_DonationsUp != null)
				{
					_DonationsUp.gameObject.SetActive(false);
				}
			}
		}

		public void ShowDonationsDown(int count)
		{
			if (count > 0)
			{
				if (_DonationsDown != null)
				{
					_DonationsDown.gameObject.SetActive(true);
					_DonationsDown.SetState(ButtonState.ACTIVE);
					_DonationsDown.SetText(count.ToString());
				}
			}
			else
			{
				if (_DonationsDown != null)
				{
					_DonationsDown.gameObject.SetActive(false);
				}
			}
		}

		public void ShowNewMessagesUp(int count)
		{
			if (count > 0)
			{
				if ( _NewMessagesUp != null )
				{
					_NewMessagesUp.gameObject.SetActive( true );
					_NewMessagesUp.SetState(ButtonState.ACTIVE);
					// The count is the only format argument, so the localized text must place it
					// at {0}.
					_NewMessagesUp.SetText(string.Format(LocalizationProvider.Localize("ID_GUILD_NEW_MESSAGES_COUNT"), count.ToString()));
				}
			}
			else
			{
				if( _NewMessagesUp != null )
				{
					_NewMessagesUp.gameObject.SetActive( false );
				}
			}
		}

		public void ShowNewMessagesDown(int count)
		{
			if (count > 0)
			{
				if ( _NewMessagesDown != null )
				{
					_NewMessagesDown.gameObject.SetActive( true );
					_NewMessagesDown.SetState(ButtonState.ACTIVE);
					_NewMessagesDown.SetText(string.Format(LocalizationProvider.Localize("ID_GUILD_NEW_MESSAGES_COUNT"), count.ToString()));
					// Clearing first keeps a click from firing both the new-messages and
					// scroll-down handlers after a mode switch. Clearing also drops the listener
					// added in Awake, so the handler is added back right after.
					_NewMessagesDown.onClick.RemoveAllListeners();
					_NewMessagesDown.onClick.AddListener(OnClickNewMessagesDown);
				}
			}
			else
			{
				if( _NewMessagesDown != null )
				{
					_NewMessagesDown.gameObject.SetActive( false );
				}
			}
		}

		public void ToggleScrollDown(bool enable)
		{
			if (_NewMessagesDown != null)
			{
				// Passing false only hides the button and leaves its listener and label as they
				// were; the next ShowNewMessagesDown with a positive count restores the
				// new-messages behaviour.
				_NewMessagesDown.gameObject.SetActive(enable);
				
				if (enable)
				{
					_NewMessagesDown.SetState(ButtonState.ACTIVE);
					_NewMessagesDown.SetText(LocalizationProvider.Localize("ID_BUTTON_SCROLLDOWN"));
					
					_NewMessagesDown.onClick.RemoveAllListeners();
					_NewMessagesDown.onClick.AddListener(OnClickScrollDown);
				}
			}
		}

		public void OnClickDonationUp()
		{
			Delegate.OnClickDonationsUp();
		}

		public void OnClickDonationDown()
		{
			Delegate.OnClickDonationsDown();
		}

		public void OnClickNewMessagesUp()
		{
			Delegate.OnClickNewMessagesUp();
		}

		public void OnClickNewMessagesDown()
		{
			Delegate.OnClickNewMessagesDown();
		}

		public void OnClickScrollDown()
		{
			Delegate.OnClickScrollDown();
		}
	}
}
