/*
 * Drives a loading window from a scene-wide instance. FadeIn records the expected step count,
 * opens the LoadingScreenController window and runs a coroutine that waits for the window's Init
 * callback before calling the caller's callback. Progress advances a shared static counter and
 * pushes the clamped fraction to the window. FadeOut asks the window to Kill itself and waits for
 * that callback, or calls back at once when no window was opened. Progress has no visible effect
 * until FadeIn has run, because it needs both the window reference and a positive total.
 */
using System.Collections;
using UnityEngine;
using System;
using static BELNEZA.AssetManager;
using Hail.UI;
using UI;

public class LoadingScreenManager : MonoBehaviour {
    public const string MIVEVO_LOGO = "loading_logo";
    public const string SCIENTIST_TOASTER = "loading_scientist";
    public const string SCIENTIST_TV = "loading_scientist_spectate";

    /// <summary>
    /// Callbacks stored by FadeIn and FadeOut and invoked when their coroutines finish; a later
    /// call before then replaces the stored one.
    /// </summary>
    Action fadeIn, fadeOut;
    static LoadingScreenManager _instance = null;

    bool useOverlay = false;

    //scene info
    public static int totalCount;
    public static int currentCount;

    LoadingScreenController ls;

    Color initialColor = Color.black;

    public static LoadingScreenManager Instance {
        get {
            return _instance;
        }
    }

    private void Awake() {
        _instance = this;
    }

    public void UpdateProgress(float pct)
    {
        if (ls != null && totalCount>0) ls.RefreshProgress(pct);
    }

    public void Progress() {
        currentCount++;

        // Clamps the count, e.g. with totalCount 3 a fourth call keeps currentCount at 3, so the
        // fraction never passes 1.
        if (currentCount >= totalCount)
        {
            currentCount = totalCount;
        }

        if(totalCount>0)
            UpdateProgress(currentCount / (float)totalCount);
    }

    /// <summary>
    /// A count of 0 leaves the bar untouched afterwards, because Progress and UpdateProgress both
    /// skip when totalCount is not positive.
    /// </summary>
    public void FadeIn(int count,Action cb=null, bool forceFlashOverlay = false, string img = "") {
        string fadeImg = img;
        if(string.IsNullOrEmpty(fadeImg))
            fadeImg = MIVEVO_LOGO;
        
        useOverlay = forceFlashOverlay;

        totalCount = count;
        currentCount=0;
        // On the first fade no window is open yet, so this is skipped; Init resets the bar to 0
        // itself.
        UpdateProgress(0);
        fadeIn = cb;
        StartCoroutine(FadeInLoadScreen(fadeImg));
    }

    public void KillOverlay(Action cb) {
        if (ls != null)
        {
            ls.KillOverlay(() =>
            {
                cb();
            });
        }
        else
        {
            cb();
        }
    }
        
    public void FadeOut(Action cb=null)  {
        fadeOut =cb;
        StartCoroutine(FadeOutLoadScreen());
    }

    IEnumerator FadeInLoadScreen(string img) {
        // currently set up for brand images
        string path = "ui_bundle/hail/loading/loadimages/"+img+".png";
        string finalPath = path;
        
        bool setupLoad = true;
        // The window is opened and stored synchronously, before the coroutine's first yield, so
        // Progress calls made after FadeIn returns already reach it.
        ls = Hail.UI.WindowsManager.Open<LoadingScreenController>( "Hail/0.0_Global/LoadingScreen", Hail.UI.UILayer.LOADING, false );
        
        ls.Init(finalPath,
            () => {
            setupLoad =false;
            },initialColor, useOverlay);
        
        
        // Polls once per frame until Init reports that its fade, or its overlay fade, has
        // completed.
        while(setupLoad) {
            yield return null;
        }

        if(fadeIn!=null)
            fadeIn();
    }

    IEnumerator FadeOutLoadScreen() {
        bool fading = true;
        // Unity's bool test also treats a destroyed window as absent, and then the callback runs
        // at once without waiting.
        if(ls) {
            ls.Kill(()=> {
                fading = false;
            });
        } else {
            if(fadeOut!=null)
                fadeOut();
            yield break;
        }
        
        while(fading) {
            yield return null;
        }

        if(fadeOut!=null)
            fadeOut();
    }
}
