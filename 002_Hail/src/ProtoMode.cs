/*
 * A GameMode that loads the MainMenu scene bundle, stops music and ambience once the bundle is in,
 * and opens HailScreen when ready. A Config passed as the mode's Data decides whether fades go
 * through WindowsManager or take a single frame.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;

public class ProtoMode : GameMode
{
    
    #region Fields

    /// <summary>
    /// Null when Data is missing or is not a ProtoMode.Config.
    /// </summary>
    public Config _config ;
    private GameObject hub;
    #endregion
    
    #region Methods

    public override IEnumerator OnLoad ()
    {
        _config = Data as Config;

        bool loading = true;
        BELNEZA.AssetManager.Instance.LoadScene("MainMenu_Bundle/MainMenu", () =>
        {
            AudioManager.Instance.StopMusic();
            AudioManager.Instance.StopAmbience();
            loading = false;
        });

        // Polls each frame until the scene-load callback clears the flag.
        while (loading)
        {
            yield return null;
        }
    }

    public override IEnumerator OnUnload ()
    {
        // Closed through its WindowController only when a hub object exists.
        if (hub)
        {
            hub.GetComponent<Hail.UI.WindowController>().Close();
        }
        
        yield return null;
    }

    public override IEnumerator FadeIn ()
    {
        // SwitchMode calls FadeOut before OnLoad, so the config may not have been read yet when a
        // fade hook runs.
        if (_config == null)
        {
            _config = Data as Config;
        }

        // Without the fader, the hook just waits one frame.
        if (_config.UseFader == false)
        {
            yield return null;
        }
        else
        {
            bool fading = true;
            Hail.UI.WindowsManager.FadeIn(() =>
            {
                fading = false;
            });

            while (fading)
            {
                yield return null;
            }
        }
    }

    public override IEnumerator FadeOut ()
    {
        if (_config == null)
        {
            _config = Data as Config;
        }

        if (_config.UseFader == false)
        {
            yield return null;
        }
        else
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
    }

    public override void OnReady ()
    {
        HailScreen.Open();
    }
    #endregion

    #region SubClasses

    public class Config
    {
        public string WindowToLoad = string.Empty;
        /// <summary>
        /// Defaults to true, so fades go through WindowsManager unless the config turns them off.
        /// </summary>
        public bool UseFader = true;
    }
    #endregion
}
