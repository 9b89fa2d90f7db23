/*
 * A GameMode for the transition scene. It loads the Transition bundle and fades out through
 * WindowsManager. In FadeIn it starts the WindowsManager fade-in and, when that fade completes,
 * runs the Config's OnReady callback.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Dev;

public class TransitionMode : GameMode
{
    #region Fields

    private Config _config ;
    #endregion
    
    #region Methods
    
    public override IEnumerator OnLoad ()
    {
        // Null when Data is missing or is not a TransitionMode.Config; FadeIn checks for that.
        _config = Data as Config;

        bool loading = true;

        BELNEZA.AssetManager.Instance.LoadScene("Transition_Bundle/Transition", () =>
        {
            loading = false;
        });

        while (loading)
        {
            yield return null;
        }
    }

    public override IEnumerator OnUnload ()
    {
        yield return null;
    }

    public override void OnReady ()
    {
    }
    
    public override IEnumerator FadeOut ()
    {
        bool fading = true;
        Hail.UI.WindowsManager.FadeOut(() =>
        {
            fading = false;
        });

        while (fading)
        {
            yield return null;
        }
    }

    public override IEnumerator FadeIn ()
    {
        // Returns without waiting for the fade, so SwitchMode moves on to OnReady while the
        // fade-in is still running.
        yield return null;
        Hail.UI.WindowsManager.FadeIn(() =>
        {
            if (_config != null)
            {
                if (_config.OnReady != null)
                {
                    _config.OnReady();
                    // Cleared after the call so the callback runs at most once.
                    _config.OnReady = null;
                }
            }
        });
    }

    #endregion

    #region SubClasses

    public class Config
    {
        public System.Action OnReady;
    }
    #endregion
}
