/*
 * A loading window with two fade layers: the main CanvasGroup on layerObject and a flash overlay
 * canvas. Init resets progress, shows an optional brand image loaded by path, then fades in either
 * the main layer or, when an overlay is required, the overlay after a sound and a short delay, and
 * calls back when done. The coroutines only change the alpha fields, and Update copies them to the
 * CanvasGroups each frame. Kill fades the main layer out and closes the window after its callback;
 * KillOverlay fades only the overlay.
 */
using UnityEngine;
using System;
using System.Collections;
using Hail.UI;
using TMPro;
using BELNEZA;
using static BELNEZA.AssetManager;
using UnityEngine.UI;

namespace UI
{
    public class LoadingScreenController : WindowController {
        public TextMeshProUGUI LoadingText;

        public Image overallProgress;

        public GameObject layerObject;

        public Image bgMaterial;

        //overlay
        public GameObject overlayObject;

        //brand
        public Image brandImage;

        private CanvasGroup cv;
        private Action callback;
        private Action overlaycallback;

        private Canvas overlay;
        private Image overlayImage;
        private CanvasGroup overlayGroup;

        /// <summary>
        /// Main layer alpha in the range 0 to 1, written by the fade coroutines and applied by
        /// Update.
        /// </summary>
        private float alpha = 0;

        //for flash overlay
        private bool requireOverlay;
        private float overlayalpha;

        protected override void Awake() {
            cv = layerObject.GetComponent<CanvasGroup>();
            overlayGroup = overlayObject.GetComponent<CanvasGroup>();
            overlay = overlayObject.GetComponent<Canvas>();
            overlayImage = overlay.GetComponent<Image>();
            
            // Starting transparent keeps the layer hidden until the first fade step.
            if (cv != null)
                cv.alpha = 0;
        }

        public void Update() {
            if(cv!=null) {
                cv.alpha = alpha;

                // The overlay alpha is pushed only while an overlay was requested; otherwise Init
                // has already set it to 0 directly.
                if(requireOverlay) {
					overlayGroup.alpha = overlayalpha;
                }
            }
        }

        public void RefreshProgress(float p)
        {
            if (overallProgress != null)
            {
                overallProgress.fillAmount = p;
            }

            if (LoadingText != null)
            {
                // Truncates, e.g. 0.678 shows "67 %".
                string loadStr = (int)(p * 100) + " %";
                LoadingText.text = loadStr;
            }
        }
        
        public void Init(string img,Action cb,Color c, bool useOverlay = false) {
            callback = cb;
            
            RefreshProgress(0);
            
            // load using title manager assetbundle
            object asset = AssetManager.Instance.LoadAsset(img,AssetStorage.TEMPORARY);
            Texture2D tex = asset as Texture2D;
            // If the asset is missing or is not a texture, the brand image keeps its current
            // sprite.
            if(tex) {
                Rect rect = new Rect(0,0,tex.width,tex.height);
                // The pivot is at the sprite centre, and preserveAspect keeps the brand art from
                // stretching to the image rect.
                Sprite sp = Sprite.Create(tex,rect,new Vector2(0.5f,0.5f));
                brandImage.GetComponent<Image>().overrideSprite = sp;
                brandImage.GetComponent<Image>().preserveAspect = true;
            }

            requireOverlay = useOverlay;

            if(requireOverlay) {
                overlay.overrideSorting = true;
                overlay.sortingOrder = 20;
				StartCoroutine (OverlayFadeIn ());
            } else {
                overlayGroup.alpha = 0;
                StartCoroutine(FadeIn());
            }
        }

        public void Kill(Action cb) {
            
            callback = cb;
            StartCoroutine(FadeOut());
        }

        public void KillOverlay(Action cb) {
            if(requireOverlay) {
                overlaycallback = cb;
                StartCoroutine(OverlayFadeOut());
            } else {
                // Without an overlay, the callback runs synchronously.
                cb();
            }

        }

        /// <summary>
        /// Plays a sound, waits 0.4 s, then raises overlayalpha at 10 per second, reaching 1 in
        /// about 0.1 s before the callback.
        /// </summary>
        IEnumerator OverlayFadeIn() {
            AudioManager.Instance.PlayFromAudioBank("ui_teleport");
			yield return new WaitForSeconds (0.4f);
            while (overlayalpha < 1)
            {

                overlayalpha +=  Time.deltaTime * 10f;


                yield return null;
            }
            overlayalpha = 1;
		
            cv.alpha = 0;


 
			if(callback!=null)
				callback ();
			
		}

        IEnumerator FadeIn() {
			while(alpha<1) {
				
				// At 3 per second a full fade takes about a third of a second; the assignment
				// after the loop clears the last frame's overshoot.
				alpha += Time.deltaTime*3;
				
				yield return null;
			}
			alpha =1;
            
			if(callback!=null)
				callback();
		}
        
        IEnumerator FadeOut() {
			while(alpha>0) {
				
				alpha -= Time.deltaTime*3;
				
				yield return null;
            }
			alpha=0;
            
			// Close runs only after a non-null callback, so Kill(null) fades the window out but
			// leaves it open.
			if(callback!=null) {
				callback();
				Close();
			}
            
		}

        public IEnumerator OverlayFadeOut() {
            // Confirm the map is fully visible before fading out
            alpha = 1;
            while (overlayalpha > 0)
            {

                // The overlay fades at 1.5 per second, about two thirds of a second from full.
                overlayalpha -= Time.deltaTime * 1.5f;
                yield return null;
            }

			overlayalpha = 0;

            if (overlaycallback != null)
                overlaycallback();
		}

	}
}
