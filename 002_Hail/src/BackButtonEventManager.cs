using UnityEngine;
using BELNEZA.Events;
using Hail.UI;

/// <summary>
/// Registered by Setup on the boot object. WindowsManager turns the back key into
/// BACK_BUTTON_PRESSED; this closes the window on top of the pop-up and critical layers, if one is
/// open (a window that refuses, such as a level-up sequence still playing, stays).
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
				window.Close();
				return;
			}
		}
	}
}
