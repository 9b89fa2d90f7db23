/*
 * Title window that fades its CanvasGroup in on Start, optionally logs in automatically
 * afterwards, and shows one of two progress bars. Static counters written by other code are read
 * every Update and turned into fill amounts and localized, upper-cased labels for the active mode.
 * Static helpers find the window in the scene, so callers can switch modes or fade it out without
 * holding a reference. A fade-out cancels a running fade-in and closes the window after calling
 * back.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections;
using Hail.UI;

namespace UI
{
    public class TitleScreenController : WindowController
    {
        /// <summary>
        /// Read when the fade-in completes; when true, LoginManager.Login is called with null.
        /// </summary>
        public static bool autoLogin = false;

        public GameObject lowPerformanceDevice;

        // download progress data
        public Image downloading_overallProgress;
        public Image downloading_currentProgress;

        public GameObject DownloadProgress;
        public Text DownloadProgressText;

        /// <summary>
        /// Divisor for the download fraction; it starts at 1 so the fraction is 0, not NaN, before
        /// a real total is set.
        /// </summary>
        public static int totalDownloadCount = 1;

        public static int currentdownloadCount = 0;
        /// <summary>
        /// Expected in the range 0 to 1; written straight into the current-file fill amount.
        /// </summary>
        public static float currentfiledownload_progress = 0;

        //load/init progress data
        public Image loading_currentProgress;
        public GameObject LoadingProgress;
        public Text LoadingProgressText;

        /// <summary>
        /// Same default as totalDownloadCount; e.g. 3 of 4 loads shows 75%.
        /// </summary>
        public static int totalLoadCount = 1;

        public static int currentLoadCount = 0;

        CanvasGroup cg;
        float alpha = 0;
        /// <summary>
        /// Set by StartFadeOut so that _fadeIn stops on its next frame instead of fighting the
        /// fade-out over alpha.
        /// </summary>
        bool fadingOut = false;

        float currentTime = 0f;

        public enum ProgressBarMode
        {
            DOWNLOADING,
            LOADING
        }

        /// <summary>
        /// Defaults to DOWNLOADING, the first enum value, until SetTitleMode is called.
        /// </summary>
        ProgressBarMode currentProgressMode;

        public static void FadeOut(Action cb=null)
        {
            TitleScreenController tsc = FindObjectOfType<TitleScreenController>();
            if (tsc)
                tsc.StartFadeOut(cb);
            else if (cb!=null)
                cb();
        }

        public void StartFadeOut(Action cb) {
            fadingOut = true;
            StartCoroutine(_fadeOut(cb));
        }


        private IEnumerator _fadeIn(Action cb = null)
        {
            while (alpha < 1f)
            {
                // Leaves alpha where it is and skips the callback, so an auto login never starts
                // once fading out has begun.
                if (fadingOut)
                    yield break;

                alpha += Time.deltaTime * 3;

                yield return null;
            }
            alpha = 1f;

            if (cb != null)
                cb();
        }

        private IEnumerator _fadeOut(Action cb = null)
        {
            while (alpha > 0f)
            {
                alpha -= Time.deltaTime * 3;

                yield return null;
            }
            alpha = 0f;
            // The flag is cleared before the callback, so it no longer blocks a later fade-in.
            fadingOut = false;

            if (cb != null)
                cb();

            // Close runs after the callback whether or not one was given, unlike
            // LoadingScreenController.FadeOut.
            Close();
        }

        public static void EnableDownloadMode(bool download)
        {
            TitleScreenController tsc = (FindObjectOfType<TitleScreenController>() as TitleScreenController);
            if (tsc != null)
            {
                if(download)
                    tsc.SetTitleMode(ProgressBarMode.DOWNLOADING);
                else
                    tsc.SetTitleMode(ProgressBarMode.LOADING);
            }
                
        }

        public void SetTitleMode(ProgressBarMode pm)
        {
            currentProgressMode = pm;

            switch (currentProgressMode)
            {
                case ProgressBarMode.DOWNLOADING:
                    // show download ui
                    DownloadProgress.SetActive(true);
                    LoadingProgress.SetActive(false);
                    break;

                case ProgressBarMode.LOADING:
                    // Entering loading mode restarts the load counter so the bar begins at 0%; the
                    // download counters are not reset here.
                    currentLoadCount = 0;

                    //show loading ui
                    DownloadProgress.SetActive(false);
                    LoadingProgress.SetActive(true);
                    break;
            }
        }

        public void Update()
        {
            switch (currentProgressMode)
            {
                case ProgressBarMode.DOWNLOADING:

                    //show download ui
                    float pct = (float)currentdownloadCount / (float)totalDownloadCount;
                    // The label is updated only when the overall bar exists, and
                    // DownloadProgressText must then be assigned.
                    if (downloading_overallProgress != null)
                    {
                        string loadString = LocalizationManager.Instance.Localize("ID_BOOT_DOWNLOADING_PROGRESS");
                        loadString = loadString.ToUpper();

                        downloading_overallProgress.fillAmount = pct;
                        DownloadProgressText.text = string.Format(loadString+" ( {0}/{1} )", currentdownloadCount, totalDownloadCount);
                    }

                    if (downloading_currentProgress != null)
                    {
                        downloading_currentProgress.fillAmount = currentfiledownload_progress;
                    }

                    break;

                case ProgressBarMode.LOADING:
                    //show loading ui
                    if (loading_currentProgress != null)
                    {
                        // E.g. 1 of 3 loads gives a fill of about 0.333 and shows 33%, truncated.
                        float pct_ = (float)currentLoadCount / (float)totalLoadCount;
                        loading_currentProgress.fillAmount = pct_;
                        string loadString = LocalizationManager.Instance.Localize("ID_BOOT_LOADING");
                        loadString = loadString.ToUpper();
                        LoadingProgressText.text = string.Format(loadString+" {0}%", (int)(pct_ * 100));
                    }
                    break;
            }

            // The CanvasGroup is looked up lazily and retried each frame until found; without one,
            // the fades only change the alpha field.
            if (cg == null)
            {
                cg = GetComponent<CanvasGroup>();

            }
            if (cg)
            {
                cg.alpha = alpha;
            }
        }

        /// <summary>
        /// Refresh, which stops music and ambience and starts the fade-in, runs after the base
        /// window setup in base.Start.
        /// </summary>
        protected override void Start()
        {
            base.Start();
            Refresh();
        }

        /// <summary>
        /// A low-performance device has been detected, add a warning message.
        /// </summary>
        public void ShowLowPerformance()
        {
            // When no warning object is assigned, this does nothing.
            if (lowPerformanceDevice)
            {
                lowPerformanceDevice.SetActive(true);
            }
        }
        
        public override void Refresh()
        {
            // Audio is stopped only when an AudioManager instance exists; the fade-in starts
            // either way.
            if (AudioManager.Instance)
            {
                AudioManager.Instance.StopMusic();
                AudioManager.Instance.StopAmbience();
            }

            base.Refresh();

            StartCoroutine(_fadeIn(()=> {
                if(!autoLogin) return;

                LoginManager.Instance.Login(null);
            }));
        }
    }
}
