/*
 * Login prompt that shows the Android sign-in option and runs platform authentication, calling
 * back when the player ignores the prompt or after a sign-in attempt.
 */
using BELNEZA.Keystone.UI;
using UI.Buttons;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class LoginPromptController : UIMonoBehaviour
    {
		public GameObject iOSIcon;
		public GameObject AndroidIcon;
		public GameObject googleSignInButton;

        System.Action _onIgnore;
        System.Action _onLogin;

        public void Init(System.Action onIgnore, System.Action onLogin)
        {
            _onIgnore = onIgnore;
            _onLogin = onLogin;
			Refresh();
        }

        public void OnIgnore()
        {
            if(_onIgnore != null)
            {
                _onIgnore();
            }
        }

        /// <summary>
        /// Shows the prompt only when the player is not signed in to the platform social service
        /// and in-app purchases are unavailable.
        /// </summary>
        public static bool ShouldShow()
        {
            return !Social.localUser.authenticated && !InAppPurchaseManager.InAppPurchaseAvailable();
        }

		public void OnSignIn_Android()
		{
			// Ignores taps while an authentication attempt is already running.
			if(AuthenticationManager.Instance && AuthenticationManager.Instance.AuthState == AuthenticationManager.AuthenticationState.AUTHENTICATING)
			{
				return;
			}


			// The callback refreshes the button and calls _onLogin whatever the result.
			AuthenticationManager.Instance.Authenticate((bool result) =>
			{
				Refresh();
				if(_onLogin != null)
				{
					_onLogin();
				}
			},
			true);

		}
		
		/// <summary>
		/// Always shows the Android icon and hides the iOS one; the sign-in button stays visible
		/// only while the player is not authenticated.
		/// </summary>
		private void Refresh()
		{
			iOSIcon.SetActive(false);
			AndroidIcon.SetActive(true);

			googleSignInButton.SetActive(true);

			if(Social.localUser.authenticated )
			{
				googleSignInButton.SetActive(false);
			}
			else
			{
				googleSignInButton.SetActive(true);
			}
		}
    }
}
