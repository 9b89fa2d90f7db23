/*
 * Plays star-rating animations on an array of Animation components, one per star.
 * SetStarRatingImmediate plays the "on" clip for the first count stars at once. SetStarRating and
 * AddStars play the glow clip star by star, each with a sound and a 0.4-second pause, then call an
 * optional callback. _startCount records how many stars are already shown, so AddStars continues
 * from there.
 */
using UnityEngine;
using System.Collections;

namespace Hail.UI
{
    public class StarRatingController : MonoBehaviour
    {
        [SerializeField]
        private Animation[] StarAnimators;

        private const string ANIM_STAR_OFF = "StarRating_Off";
        private const string ANIM_STAR_ON = "StarRating_On";
        private const string ANIM_STAR_GLOW = "StarRating_Glow";
        /// <summary>
        /// Holds the count from the last setter or completed AddStars, and is the first index
        /// AddStarsRoutine animates.
        /// </summary>
        private int _startCount = -1;
        private float _starDelay = 0.4f;

        public void SetStarRatingImmediate(int count)
        {
            if (count > StarAnimators.Length)
            {
                Debug.LogError("Trying to set more stars than is available!");
                return;
            }

            _startCount = count;
            // Only the first count stars are touched; stars beyond them keep their current state.
            for (int i = 0; i < count; i++)
            {
                if(!StarAnimators[i].gameObject.activeSelf)
                {
                    StarAnimators[i].gameObject.SetActive(true);
                }
                StarAnimators[i].Play(ANIM_STAR_ON);
            }

        }

        public void ToggleStars(bool on)
        {
            for(int i = 0; i < StarAnimators.Length; i++)
            {
                StarAnimators[i].gameObject.SetActive(on);
            }
        }

        public void AddStars(int finalCount, System.Action onComplete = null)
        {
            StartCoroutine(AddStarsRoutine(finalCount, onComplete));
        }

        private IEnumerator AddStarsRoutine(int count, System.Action onComplete)
        {
            // Continues from the stored count; for example, with _startCount 1 and count 3, stars
            // 1 and 2 glow over 0.8 seconds.
            for (int i = _startCount; i < count; i++)
            {
                StarAnimators[i].Play(ANIM_STAR_GLOW);
                AudioManager.Instance.PlayFromAudioBank("battle_stars");
                yield return new WaitForSeconds(_starDelay);
            }

            // Updated only after the loop, so a second AddStars started mid-routine would begin
            // from the old count.
            _startCount = count;

            if (onComplete != null)
            {
                onComplete();
            }
        }

        public void SetStarRating(int count, System.Action onComplete = null)
        {
            if (count > StarAnimators.Length)
            {
                Debug.LogError("Trying to set more stars than is available!");
                return;
            }

            // Stored before the routine runs, so the count is already final while the glow
            // sequence is still playing.
            _startCount = count;

            StartCoroutine(SetStarsRoutine(count, onComplete));
        }

        private IEnumerator SetStarsRoutine(int count, System.Action onComplete)
        {
            for (int i = 0; i < count; i++)
            {
                StarAnimators[i].Play(ANIM_STAR_GLOW);
                AudioManager.Instance.PlayFromAudioBank("battle_stars");
                yield return new WaitForSeconds(_starDelay);
            }

            if (onComplete != null)
            {
                onComplete();
            }
        }
    }
}
