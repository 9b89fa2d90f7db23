/*
 * Handles errors that end the connection. HandleFatalError pauses the AI and, when an AI system
 * exists, closes the dialogue, popup, overlay and battle layers. It then tears down the client and
 * shows a localized global popup whose button runs OnConfirmQuit, which returns the game to the
 * title screen and clears session state. The static FatalErrorActive flag blocks further fatal
 * handling until OnConfirmQuit clears it, and _errorsReceived counts fatal errors until
 * ResetErrorCounter zeroes it. Response errors enter through HandleError(ResponseError), which
 * sends status 500 and above down the fatal path. DisplayForceQuit shows a separate popup whose
 * only button ends the process.
 */
using System;
using System.Collections.Generic;

using UnityEngine;

using OZ;
using OZ.ClientLog;
using BELNEZANet.Protocol;
using FensaRa.Text;
using Hail.UI;
using BELNEZA.FTE;
using BELNEZA.Simulation;

using BELNEZA.Keystone.UI;
using System.Net.NetworkInformation;
using System.Diagnostics;

namespace BELNEZA.Client
{
	public class ClientErrorManager : MonoBehaviour
	{
		/// <summary>
		/// Counts fatal errors handled since the last ResetErrorCounter; once it reaches 3, a 15
		/// second server loading screen comes before the error popup.
		/// </summary>
		private static int _errorsReceived = 0;
		/// <summary>
		/// Set while a fatal error is being shown, and while it is true later HandleFatalError
		/// calls return at once; only OnConfirmQuit sets it back to false.
		/// </summary>
		public static bool FatalErrorActive = false;

		public static void ResetErrorCounter() {
			_errorsReceived = 0;
		}

	    public static void HandleFatalError(string message) {
			if (FatalErrorActive) return;

			if (AISystem.Instance != null) {
				AISystem.Instance.PauseAI ();
				WindowsManager.CloseAllOnLayer (UILayer.DIALOGUE);
				WindowsManager.CloseAllOnLayer (UILayer.POPUP);
				WindowsManager.CloseAllOnLayer (UILayer.OVERLAY);
				WindowsManager.CloseAllOnLayer (UILayer.BATTLE);
			}

	    	_errorsReceived++;
	        FatalErrorActive = true;

	        // Hides the UI loading view, shows the popup and then disconnects; the popup's
	        // continue button runs OnConfirmQuit.
	        System.Action handleError = delegate() {
				WindowsManager.HideLoading(LoadingViewType.UI);
				ShowErrorMessage("ID_GLOBAL_ERROR", message, "ID_BUTTON_CONTINUE", OnConfirmQuit);
				ForceDisconnect();
			};

	        // Example: the first and second fatal errors after a reset show the popup at once,
	        // while the third and every later one first shows the server loading view for 15
	        // seconds.
	        if (_errorsReceived >= 3) {
				WindowsManager.ShowLoading(LoadingViewType.SERVER, true, false);
				GameplayUtility.Delay(null, 15f, delegate() {
					WindowsManager.HideLoading(LoadingViewType.SERVER);
					handleError();
				});
	        } 
	        else {
				handleError();
	        }
	    }

        /// <summary>
        /// Stops each client activity in turn (connection, socket, heartbeat, pending requests,
        /// request timer), then marks authentication uninitialised and cleans up the first-time
        /// flow.
        /// </summary>
        private static void ForceDisconnect()
        {
            ClientManager.Instance.Disconnect(false);
            ClientManager.Instance.Close();
            ClientManager.Instance.StopHeartbeat();
            if (ClientManager.Instance.Client != null)
            {
                ClientManager.Instance.Client.CancelPendingRequests();
            }
            ClientManager.Instance.StopRequestTimer();


			if (AuthenticationManager.Instance != null) {
				AuthenticationManager.Instance.initialized = false;
			}

			FtueManager.ForceCleanUp ();
        }

		/// <summary>
		/// Public form for non-fatal messages: the same popup with the default title and button
		/// keys, and a button that does nothing.
		/// </summary>
		public static void ShowErrorMessage (string message) {
			ShowErrorMessage ("ID_GLOBAL_ERROR", message, "ID_BUTTON_CONTINUE", delegate() {
				// Do nothing
			});
		}

		/// <summary>
		/// Every string argument is a localization key; the alert has no close button, so its
		/// single button, paired with the single callback, is the only way to dismiss it.
		/// </summary>
		private static void ShowErrorMessage (string title, string message, string button, System.Action callback) {
			var localTitle = LocalizationManager.Instance.Localize (title);
			var localMessage = LocalizationManager.Instance.Localize (message);
			var localButton = LocalizationManager.Instance.Localize (button);

			Keystone.UI.Alert.Config errorConfig = new Keystone.UI.Alert.Config {
				Title = localTitle,
				Message = localMessage,
				ShowClose = false,
				WindowActions = new List<System.Action> { callback },
				ButtonInfo = new List<string> { localButton },
				PrefabName = "Hail/0.0_Global/GlobalPopup"
			};
			Keystone.UI.Alert.Show (errorConfig);
		}

		/// <summary>
		/// Runs from the fatal popup: disconnects again, clears FatalErrorActive so later fatal
		/// errors can be shown, clears game, settings, chat and card state, and returns to the
		/// title screen with auto login on.
		/// </summary>
		public static void OnConfirmQuit() {
            // go to main menu
			AuthenticateAndroid.checkSignInDeclined = false;
			ForceDisconnect();
			FatalErrorActive = false;

			if (HailGame.Instance != null) HailGame.Instance.CleanUp (false);
			Setup.menuFlow = false;
            if (SettingsManager.Instance) SettingsManager.Instance.Clear();
           
            global::UI.TitleScreenController.autoLogin = true;
			if (GameModeManager.Instance != null) {
				// Outside the title screen, the loading layer is closed and the mode is switched;
				// on the title screen already, its object is sent Refresh instead.
				if (GameModeManager.Instance.CurrentModeType != GameModeManager.GameModeType.TitleScreenMode) {
					WindowsManager.CloseAllOnLayer (UILayer.LOADING);
					GameModeManager.Instance.SetMode (GameModeManager.GameModeType.TitleScreenMode);
				}
				else {
					global::UI.TitleScreenController.autoLogin = true;
					GameModeManager.Instance.GameModeObject.SendMessage("Refresh", SendMessageOptions.DontRequireReceiver);
				}
			}
			else {
				global::UI.TitleScreenController.autoLogin = true;
			}

			if (ChatManager.Instance != null) {
				ChatManager.Instance.ResetChatConnection ();
			}

			if (CardManager.Instance != null) {
				CardManager.Instance.ClearCardsAndDecks ();
			}
		}

		/// <summary>
		/// Builds a popup with no close button whose only action kills the current process.
		/// </summary>
		public static void DisplayForceQuit () {
			Keystone.UI.Alert.Config forceQuitConfig = new Keystone.UI.Alert.Config {
				Title = LocalizationManager.Instance.Localize("ID_FORCEQUIT_TITLE"),
				Message = LocalizationManager.Instance.Localize ("ID_FORCEQUIT_MESSAGE"),
				WindowActions = new List<System.Action> {
					() => Process.GetCurrentProcess().Kill()
				},
				ButtonInfo = new List<string>{ LocalizationManager.Instance.Localize("ID_QUITGAME_QUIT") },
				ShowClose = false
			};

			Alert.Show (forceQuitConfig);
		}

		public static void HandleError(string msg) {
		}

		/// <summary>
		/// Status codes of 500 and above take the fatal path; every other code goes to the string
		/// overload.
		/// </summary>
		public static void HandleError(ResponseError res) {
			if (res.statusCode >= 500) {
				HandleFatalError (res.message);
			} else {
				HandleError(res.message);
			}
		}
	}
}
