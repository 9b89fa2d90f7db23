/*
 * Plays a toaster's opening, reveal and outro clips and sets its drop-count text. Init maps a
 * toaster ID to a number and must run first, because every clip name except the outro is built
 * from that number padded to two digits, so 3 gives "Toaster03_Opening". Init samples the opening
 * clip at time 0 so its first frame shows before it plays. Intro and reveal each play a sound from
 * the audio bank and then the clip. When a callback is given, they run it through a
 * PlayWithCallback coroutine on this component. Two static methods convert between toaster IDs and
 * numbers.
 */
using UnityEngine;
using System;
using Hail.Sound;
using BELNEZA.Keystone;

namespace Hail.UI
{
    public class TreasureRevealToasterController : MonoBehaviour
    {
        #region Unity Inspector

        [SerializeField]
        private Animation _Animation;

        [SerializeField]
        private PulseTextController _DropAmount;

        #endregion

        #region Constants

        public const string ANIM_TOASTER_INTRO_FORMAT = "Toaster{0}_Opening";
        public const string ANIM_TOASTER_REVEAL_FORMAT = "Toaster{0}_Reveal";
        public const string ANIM_TOASTER_OUTRO = "ToasterOutro";

        #endregion

        #region Fields

        /// <summary>
        /// This holds 0 until Init runs, which would produce "Toaster00_…" clip names.
        /// </summary>
        private int _number;

        #endregion

        #region Methods

        public void Init(string toasterId)
        {
            _number = GetToasterNumber(toasterId);
            string clipName = string.Format(ANIM_TOASTER_INTRO_FORMAT, _number.ToString("00"));
            _Animation.SampleAtTime(clipName, 0);
        }

        public void PlayIntroAnimation(Action onComplete = null)
        {
            string anim = string.Format(ANIM_TOASTER_INTRO_FORMAT, _number.ToString("00"));
            AudioManager.PlayIdFromAudioBank("ui_toaster_drop");

            if (onComplete != null)
            {
                StartCoroutine(_Animation.PlayWithCallback(anim, () => { onComplete(); }));
            }
            else
            {
                _Animation.Play(anim);
            }
        }

        public void PlayRevealAnimation(Action onComplete = null)
        {
            string anim = string.Format(ANIM_TOASTER_REVEAL_FORMAT, _number.ToString("00"));
            AudioManager.PlayIdFromAudioBank("ui_toaster_reveal");

            if (onComplete != null)
            {
                StartCoroutine(_Animation.PlayWithCallback(anim, () => { onComplete(); }));
            }
            else
            {
                _Animation.Play(anim);
            }
        }

        /// <summary>
        /// Does nothing when no drop-amount text is assigned. The animate flag is passed through to
        /// the pulse text.
        /// </summary>
        public void SetDropAmount(int count, bool animate)
        {
            if (_DropAmount != null)
            {
                _DropAmount.SetText(count.ToString(), animate);
            }
        }

        public void PlayOutroAnimation()
        {       
            if (_Animation != null)
            {
                _Animation.Play(ANIM_TOASTER_OUTRO);
            }
        }

        /// <summary>
        /// Matches substrings in a fixed order, so longer IDs are checked before their shorter
        /// keywords. For example, "quest_bronze" contains "bronze" and must yield 13 before the
        /// plain bronze check would give 1. Any ID matching no keyword falls back to 1. toasterId
        /// must not be null.
        /// </summary>
        public static int GetToasterNumber(string toasterId)
        {
            int toasterNum = 0;

            if (toasterId.Contains("quest_bronze"))
            {
                toasterNum = 13;
            }
            else if (toasterId.Contains("quest_silver"))
            {
                toasterNum = 14;
            }
            else if (toasterId.Contains("quest_gold"))
            {
                toasterNum = 15;
            }
            else if (toasterId.Contains("season_bronze"))
            {
                toasterNum = 16;
            }
            else if (toasterId.Contains("season_silver"))
            {
                toasterNum = 17;
            }
            else if (toasterId.Contains("season_gold"))
            {
                toasterNum = 18;
            }
            else if (toasterId.Contains("bronze"))
            {
                toasterNum = 1;
            }
            else if (toasterId.Contains("silver"))
            {
                toasterNum = 2;
            }
            else if (toasterId.Contains("gold"))
            {
                toasterNum = 3;
            }
            else if (toasterId.Contains("giant"))
            {
                toasterNum = 4;
            }
            else if (toasterId.Contains("super"))
            {
                toasterNum = 6;
            }
            else if (toasterId.Contains("magical"))
            {
                toasterNum = 5;
            }
            else if (toasterId.Contains("epic"))
            {
                toasterNum = 7;
            }
            else if (toasterId.Contains("legendary"))
            {
                toasterNum = 8;
            }
            else if (toasterId.Contains("generic_blue"))
            {
                toasterNum = 9;
            }
            else if (toasterId.Contains("generic_pink"))
            {
                toasterNum = 10;
            }
            else if (toasterId.Contains("guild"))
            {
                toasterNum = 11;
            }
            else if (toasterId.Contains("tournament"))
            {
                toasterNum = 12;
            }
            else if (toasterId.Contains("blinddraft"))
            {
                toasterNum = 19;
            }
            else if (toasterId.Contains("energyx2"))
            {
                toasterNum = 20;
            }
            else if (toasterId.Contains("energyx3"))
            {
                toasterNum = 21;
            }
            else if (toasterId.Contains("suddendeath"))
            {
                toasterNum = 22;
            }
            else if (toasterId.Contains("premadedeck"))
            {
                toasterNum = 23;
            }
            else
            {
                toasterNum = 1;
            }

            return toasterNum;
        }

        /// <summary>
        /// Returns the keyword for each number from 1 to 23, and "bronze" for any other value.
        /// Checked case by case, passing each returned keyword back through GetToasterNumber gives
        /// the same number again.
        /// </summary>
        public static string GetToasterIdFromNumber(int toasterNum)
        {
            string toasterId = string.Empty;

            switch (toasterNum)
            {
                case 1: toasterId = "bronze"; break;
                case 2: toasterId = "silver"; break;
                case 3: toasterId = "gold"; break;
                case 4: toasterId = "giant"; break;
                case 5: toasterId = "magical"; break;
                case 6: toasterId = "super"; break;
                case 7: toasterId = "epic"; break;
                case 8: toasterId = "legendary"; break;
                case 9: toasterId = "generic_blue"; break;
                case 10: toasterId = "generic_pink"; break;
                case 11: toasterId = "guild"; break;
                case 12: toasterId = "tournament"; break;
                case 13: toasterId = "quest_bronze"; break;
                case 14: toasterId = "quest_silver"; break;
                case 15: toasterId = "quest_gold"; break;
                case 16: toasterId = "season_bronze"; break;
                case 17: toasterId = "season_silver"; break;
                case 18: toasterId = "season_gold"; break;
                case 19: toasterId = "blinddraft"; break;
                case 20: toasterId = "energyx2"; break;
                case 21: toasterId = "energyx3"; break;
                case 22: toasterId = "suddendeath"; break;
                case 23: toasterId = "premadedeck"; break;
                default: toasterId = "bronze"; break;
            }

            return toasterId;
        }

        #endregion
    }
}
