/*
 * Edits a UI Text through the device touch screen keyboard. A click opens the keyboard seeded with
 * the last accepted text, and Update polls it each frame to mirror typing into myText. When input
 * is done and not canceled, the text is submitted and both copies are cleared.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;

namespace BELNEZA.Keystone.UI
{
	[System.Serializable]
	public class MobileKeyboardInputController : MonoBehaviour, IPointerClickHandler
	{
		public Text myText;

		private Action<string> _onSubmit;

		private TouchScreenKeyboard Keyboard;

		private bool isKeyboardOpen;
		string KeyboardText = string.Empty;
	    
	    int maxLength = 255; 
	    
	    public void SetMaxText(int l)
	    {
	        maxLength = l;
	    }

		public void OnPointerClick(PointerEventData eventData)
		{
			OpenKeyboard();
		}

		public void OpenKeyboard()
		{
			Keyboard = TouchScreenKeyboard.Open(KeyboardText, TouchScreenKeyboardType.Default, false, false);
			isKeyboardOpen = true;
		}

		public void CloseKeyboard()
		{
	        if(Keyboard != null)
	        {
	            Keyboard.active = false;
	        }
		}

		public void RegisterOnSubmit(Action<string> onSubmit)
		{
			_onSubmit = onSubmit;
		}

		/// <summary>
		/// Sends myText as it is, without the line-break replacement done in Update.
		/// </summary>
		public void SubmitText()
		{
			if(_onSubmit != null)
	        {
				_onSubmit(myText.text);
			}
		}

		void Update()
		{
			if (isKeyboardOpen && Keyboard != null)
			{			
				if (Keyboard.done && !Keyboard.wasCanceled)
				{
					isKeyboardOpen = false;

					if (_onSubmit != null)
					{
						myText.text = myText.text.Replace('\n', ' ');
	                    myText.text = myText.text.Replace('\r', ' ');
						_onSubmit(myText.text);
					}

					// Clearing happens whether or not a submit callback is registered.
					myText.text = string.Empty;
					KeyboardText = string.Empty;

					return;
				}
	            
				if(Keyboard != null)
	            {
	                // Text shorter than maxLength is accepted; otherwise the keyboard is reset to
	                // the last accepted text, so with maxLength 10 at most 9 characters stick.
	                if(Keyboard.text.Length < maxLength)
	                {
	                    KeyboardText = Keyboard.text;
	                    myText.text = KeyboardText;
	                }
	                else
	                {
	                    Keyboard.text = KeyboardText;
	                }
	            }
	        }       
		}
	}
}
