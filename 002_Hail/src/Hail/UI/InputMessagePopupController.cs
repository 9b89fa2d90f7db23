/*
 * Popup with a text field that passes the entered text to a confirm callback and then closes.
 */
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
	public class InputMessagePopupController : WindowController
	{
		[SerializeField]
		private TextInputController _Message;

		System.Action<string> _onConfirm;
		
		public void Init(System.Action<string> onConfirm, string defaultText = "")
		{
			_onConfirm = onConfirm;
			_Message.SetCurrentText(defaultText);
		}
		
		/// <summary>
		/// Closes the popup even when no callback was set.
		/// </summary>
		public void OnClickConfirm()
		{
			if(_onConfirm != null)
			{
				_onConfirm(_Message.GetCurrentText());
			}
			
			Close();
		}
	}
}
