/*
 * Drives a drop-zone canvas with a fade-out and a grow animation for a left or right zone. Toggle
 * shows the canvas or fades it out, and sets the grid preview. IncreaseDropZone starts a coroutine
 * that stretches one zone's height toward TargetHeight while it fills or empties the centre
 * border. The _stop flag is shared: showing the canvas or starting a grow sets it, and a running
 * FadeOut checks it each frame and aborts. While a grow runs, Toggle only records its request, and
 * the routine replays the latest one when it finishes.
 */
using System.Collections;
using BELNEZA.Client;
using BELNEZA.Client.Gamedata;
using BELNEZA.Client.Model;
using BELNEZA.Client.Service;
using BELNEZA.Keystone.UI;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class DropZoneController : MonoBehaviour
    {
        public float FadeOutTime = 0.5f;
        public Canvas Canvas;
        public float TargetHeight = 9f;
        public float AnimTime = 1.5f;
        public RectTransform LeftZone;
        public RectTransform RightZone;
        public Image CenterBorder;
        public GameObject GridPreview;

        /// <summary>
        /// These hold the last requested enemy-zone and grid state, which IncreaseZoneRoutine
        /// replays through Toggle after it ends.
        /// </summary>
        private bool _enemyZone = false;
        private bool _grid = false;
        private bool _increasing = false;
        /// <summary>
        /// Each is set while a grow for that side runs, so a finishing routine can tell that the
        /// other side is still growing and skip its replay.
        /// </summary>
        private bool _animLeft = false;
        private bool _animRight = false;
        /// <summary>
        /// No code in this class resets either flag, so only the first grow ever takes the
        /// first-side branch.
        /// </summary>
        private bool _firstSidePlayed = false;
        private bool _secondSidePlayed = false;

        private WaitForSeconds _waitOneSecond = new WaitForSeconds(1f);

        private bool _stop = false;

        public void Toggle(bool enemyZone, bool grid)
        {
            // Full opacity is restored first in case a fade had lowered it, and setting _stop when
            // showing makes any running FadeOut stop with the canvas visible.
            Canvas.GetComponent<CanvasGroup>().alpha = 1f;
            _stop = enemyZone;

            // The requested state is always stored; while a grow animation runs it is only stored,
            // and the routine applies it with Toggle once it ends.
            _enemyZone = enemyZone;
            _grid = grid;
            if (_increasing)
            {
                return;
            }

            if (enemyZone)
            {
                Canvas.gameObject.SetActive(enemyZone);
            }
            else
            {
                Hide();
            }

            if (GridPreview != null)
            {
                GridPreview.gameObject.SetActive(grid);
            }
        }

        public void IncreaseDropZone(bool left)
        {
            _stop = true;
            Canvas.GetComponent<CanvasGroup>().alpha = 1f;
            if (left)
            {
                _animLeft = true;
            }
            else
            {
                _animRight = true;
            }

            StartCoroutine(IncreaseZoneRoutine(left));
        }

        private void Hide()
        {
            StartCoroutine(FadeOut());
        }

        /// <summary>
        /// Lowers the CanvasGroup alpha linearly from 1 to 0 over FadeOutTime, then deactivates the
        /// canvas and puts alpha back to 1 so the next activation starts fully visible. With
        /// FadeOutTime 0.5 and 0.25 s elapsed, alpha is 0.5.
        /// </summary>
        IEnumerator FadeOut()
        {
            _stop = false;
            CanvasGroup g = Canvas.GetComponent<CanvasGroup>();
            g.alpha = 1f;
            yield return null;

            float time = 0f;
            while (time < FadeOutTime)
            {
                g.alpha = 1f - (time / FadeOutTime);
                time += Time.deltaTime;
                yield return null;
                // This is checked after every frame, so a Toggle(true, ...) or IncreaseDropZone
                // call in between ends the fade with the canvas fully shown.
                if (_stop)
                {
                    g.alpha = 1f;
                    yield break;
                }
            }

            Canvas.gameObject.SetActive(false);

            g.alpha = 1f;
            yield return null;
        }

        IEnumerator IncreaseZoneRoutine(bool left)
        {
            _increasing = true;
            Canvas.gameObject.SetActive(true);
            RectTransform zoneRect = RightZone;
            if (left)
            {
                zoneRect = LeftZone;
            }

            // The first grow fills the border from fill origin 0, and later grows switch to origin
            // 1 and empty it instead.
            bool firstSide = !_firstSidePlayed;
            if (firstSide)
            {
                CenterBorder.fillOrigin = 0;
                _firstSidePlayed = true;
            }
            else
            {
                CenterBorder.fillOrigin = 1;
                _secondSidePlayed = true;
            }

            float originalHeight = zoneRect.rect.height;

            float elapsed = AnimTime;
            while (elapsed > 0f)
            {
                elapsed -= Time.deltaTime;
                // Progress runs from 0 to 1. With AnimTime 1.5 and 0.75 s left, lerpAmount is 0.5
                // and the height is halfway from the starting height to TargetHeight.
                float lerpAmount = Mathf.Clamp(1f - (elapsed / AnimTime), 0f, 1f);
                zoneRect.sizeDelta = new Vector2(zoneRect.sizeDelta.x, Mathf.Lerp(originalHeight, TargetHeight, lerpAmount));

                // Once a second-side grow has started, the first-side routine stops writing
                // fillAmount so the two don't overwrite each other.
                if (firstSide && !_secondSidePlayed)
                {
                    CenterBorder.fillAmount = lerpAmount;
                }

                if (!firstSide)
                {
                    CenterBorder.fillAmount = 1f - lerpAmount;
                }

                yield return null;
            }

            // The grown zone is held for one second before _increasing is released.
            yield return _waitOneSecond;

            _increasing = false;
            if (left)
            {
                _animLeft = false;
            }
            else
            {
                _animRight = false;
            }

            // If the other side is still growing, the replay is left to that routine, so the
            // stored state is applied only once both have ended.
            if (left && _animRight)
            {
                yield break;
            }

            if (!left && _animLeft)
            {
                yield break;
            }
            Toggle(_enemyZone, _grid);
        }
    }
}
