/*
 * Runs a consent window whose confirm button stays disabled and whose image stays greyed until the
 * toggle is on. Confirming runs the stored callback and then closes the window. SetUp must run
 * first to reset that state.
 */
using UnityEngine;
using UnityEngine.UI;
using BELNEZA.Keystone;
using TMPro;
using Hail.UI;


namespace BELNEZA.Keystone.UI
{
	public class ConsentController : WindowController
	{

		#region Inspector Properties

		public TextMeshProUGUI Title;
		public TextMeshProUGUI Message;
		public Toggle ConsentToggle;
		public UIMaterialController _imageDesatController;
		public ButtonBaseController ConsentButton;

		#endregion

		System.Action _callback;


		public virtual void SetUp(System.Action callback)
		{
			_callback = callback;
			_imageDesatController.desaturation = 1f;
			ConsentButton.Interactable = false;
		}

		public void OnSelected()
		{

			_imageDesatController.desaturation = ConsentToggle.isOn ? 0 : 1;
			ConsentButton.Interactable = ConsentToggle.isOn;
		}

		public void OnClick()
		{
			if (ConsentButton.Interactable)
			{
				// With no callback set, the window stays open.
				if (_callback != null)
				{
					_callback();
					Close();
				}
			}
		}

		/// <summary>
		/// Opens a fixed privacy policy page outside the app.
		/// </summary>
		public void OpenPrivatePolicy()
		{
			Application.OpenURL("http://www.studio.example/legal/privacypolicy.html");
		}

	}
}
