/*
 * A timed intro screen. PlayRoutine runs the intro animation until its completion callback fires,
 * holds the idle animation for _Duration seconds, then runs the outro the same way. The intro and
 * outro sound hooks are empty here for subclasses to fill.
 */
using System.Collections;
using Hail.UI;
using UnityEngine;

namespace Hail.UI
{
    public class BattleHudIntroBaseScreenController : WindowController
    {
        [SerializeField] private float _Duration = 1;
        /// <summary>
        /// Seconds the sequence controller waits before activating this screen.
        /// </summary>
        public float Delay = 0.5f;

        public IEnumerator PlayRoutine()
        {
            yield return StartCoroutine(PlayIntro());
            yield return StartCoroutine(PlayIdle());
            yield return StartCoroutine(PlayOutro());
        }

        public IEnumerator PlayIntro()
        {
            // The intro sound plays as the intro animation starts, as the outro's does.
            PlayIntroSound();
            bool complete = false;
            _WindowAnimator.Play(WindowAnimationController.WindowAnims.INTRO, () => { complete = true; });
            // Polls once per frame; if the animator never invokes the callback, the routine never
            // ends.
            while(!complete) {
                yield return null;
            }
        }

        protected virtual void PlayIntroSound() { }

        protected virtual void PlayOutroSound() { }

        public IEnumerator PlayIdle()
        {
            _WindowAnimator.Play(WindowAnimationController.WindowAnims.IDLE);
            yield return new WaitForSeconds(_Duration);
        }

        public IEnumerator PlayOutro()
        {
            PlayOutroSound();
            bool complete = false;
            _WindowAnimator.Play(WindowAnimationController.WindowAnims.OUTRO, () => { complete = true; });
            while(!complete) {
                yield return null;
            }
        }
    }
}
