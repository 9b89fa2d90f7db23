using UnityEngine;
using BELNEZA.Events;
using Hail.UI;

/// <summary>
/// Registered by Setup on the boot object. WindowsManager turns the back key into
/// BACK_BUTTON_PRESSED; this closes the window on top of the pop-up and critical layers, if one is
/// open (a window that refuses, such as a level-up sequence still playing, stays). An alert that
/// offers no close (a fatal error's) stays too: only its button runs its action.
/// </summary>
public partial class BackButtonEventManager : MonoBehaviour
{
	void OnEnable()
	{
		GameEventsManager.Instance.RegisterListener("BACK_BUTTON_PRESSED", CloseTopWindow);
	}

	void OnDisable()
	{
		GameEventsManager.Instance.UnregisterListener("BACK_BUTTON_PRESSED", CloseTopWindow);
	}

	void CloseTopWindow()
	{
		if (WindowsManager.GetWindowCountForLayer(UILayer.POPUP) + WindowsManager.GetWindowCountForLayer(UILayer.CRITICAL) == 0)
		{
			return;
		}
		foreach (WindowController window in FindObjectsOfType<WindowController>())
		{
			if (window.TopMostWindow)
			{
				BELNEZA.Keystone.UI.Alert alert = window as BELNEZA.Keystone.UI.Alert;
				if (alert == null || alert.OffersClose)
				{
					window.Close();
				}
				return;
			}
		}
	}
}
