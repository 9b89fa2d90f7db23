/*
 * A GameMode that opens the TitleScreen window on the LOADING layer. FadeIn waits for the
 * WindowsManager fade, while FadeOut only flags ResolutionManager. Refresh refreshes the open
 * window or, if there is none, reloads this mode.
 */
using UnityEngine;
using System.Collections;
using Dev;
using UnityEngine.SceneManagement;
using Hail.Utility;
using Hail.UI;

public class TitleScreenMode : GameMode
{
    #region Methods
    GameObject titleScreen;
    
    public override IEnumerator OnLoad ()
    {
        titleScreen = WindowsManager.Open("Hail/0.0_Global/TitleScreen", UILayer.LOADING);
        yield return null;
    }

    public void Refresh()
    {
        if (titleScreen != null)
        {
            titleScreen.GetComponent<UI.TitleScreenController>().Refresh();
        }
        else
        {
            // forceLoad is needed because SetMode ignores requests for the mode that is already
            // current.
            GameModeManager.Instance.SetMode(GameModeManager.GameModeType.TitleScreenMode, null, null, true);
        }
    }

    public override IEnumerator OnUnload ()
    {
        yield return null;
    }

    public override IEnumerator FadeIn ()
    {
        bool fading = true;
        WindowsManager.FadeIn(() => 
        {
            fading = false;
        });

        while (fading)
        {
            yield return null;
        }
    }

    public override IEnumerator FadeOut ()
    {
        if (ResolutionManager.Instance != null)
        {
            // Lets resolution changes happen while this mode is faded out.
            ResolutionManager.Instance.SafeToChangeResolution = true;
        }

        yield return null;
    }

    public override void OnReady ()
    {
        // SwitchMode restores the system sleep setting just before OnReady, so this turns sleep
        // prevention back on for the title screen.
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }
    #endregion
}
