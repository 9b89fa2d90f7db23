/*
 * Shows card duplicate progress as a filled bar with a current/required text, plus a state that
 * selects both an animation clip and a bar sprite color. Set updates the bar at once and changes
 * state only when the state differs. Animate and AnimateWithText hand animated progress to the
 * inner ProgressBarController. The last applied state is kept in _currentState and replayed by
 * OnEnable.
 */
using BELNEZA.Keystone;
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
    public class LoadoutSlotProgressBarController : MonoBehaviour
    {
        [SerializeField]
        private Animation _StateAnimation;

        [SerializeField]
        private ProgressBarController _ProgressBar;

        [SerializeField]
        private Image _BarImage;

        #region STATE ANIMATIONS

        private const string ANIM_STATE_IDLE = "LevelBarIdle";
        private const string ANIM_STATE_UPGRADABLE = "LevelBarGreen";
        /// <summary>
        /// Public rather than const, so Unity serializes it and each instance can use a different
        /// clip name.
        /// </summary>
        public string ANIM_STATE_UPGRADABLE_LOOP = "LevelBarReadyLevelUp";
        private const string ANIM_STATE_MAX = "LevelBarMax";

        #endregion

        #region SPRITES

        private const string SPRITE_BAR_BLUE = "bar_blue";
        private const string SPRITE_BAR_GREEN = "bar_green";
        private const string SPRITE_BAR_ORANGE = "bar_orange"; 

        #endregion

        #region Enums

        public enum BarState
        {
            None = -1,
            Idle,
            Upgradable,
            UpgradableLoop,
            Max
        }

        /// <summary>
        /// Last state applied by SetState; None until the first one is applied.
        /// </summary>
        private BarState _currentState = BarState.None;

        #endregion

        private string _progressText = string.Empty;

        private bool audioBankAvailable = false;
        /// <summary>
        /// Start marks the audio bank available only when this ID is non-empty.
        /// </summary>
        [SerializeField]
        public string AudioBankId = "ui_progress";

        public BarState State
        {
            get
            {
                return _currentState;
            }
        }

        private int lastcurrent = 0;

        public void Start()
        {
            lastcurrent = 0;

            if (!string.IsNullOrEmpty(AudioBankId))
            {
                audioBankAvailable = true;
            }
        }

        /// <summary>
        /// Does nothing without a ProgressBarController. The fill is current divided by required,
        /// or 0 when either is zero or negative: 6 of 10 gives 0.6 with text "6/10", and 12 of 10
        /// gives 1.2 with text "12/10".
        /// </summary>
        public void Set(int current, int required, BarState state)
        {
            if (_ProgressBar != null)
            {
                float value;

                if (current <= 0 || required <= 0)
                {
                    value = 0;
                }
                else
                {
                    value = current / (float)required;
                }

                lastcurrent = current;

                _progressText = current + "/" + required;

                // The bar's own text is set empty here and then replaced by SetText below.
                _ProgressBar.Set(value, string.Empty);

                if (_currentState != state)
                {
                    SetState(state);
                }

                SetText(_progressText);
            }
        }

        /// <summary>
        /// A None state leaves the current state untouched; the fill fraction uses the same zero
        /// rule as Set.
        /// </summary>
        public void Animate(int target, int required, BarState state, System.Action onComplete, float timeOverride)
        {
            if(state != LoadoutSlotProgressBarController.BarState.None)
            {
                SetState(state);
            }

            float value;

            if (target <= 0 || required <= 0)
            {
                value = 0;
            }
            else
            {
                value = target / (float)required;
            }

            _ProgressBar.Animate(value, onComplete, timeOverride);
        }

        /// <summary>
        /// Counting from current toward target and drawing the text are left to the inner progress
        /// bar.
        /// </summary>
        public void AnimateWithText(int current, int target, int required, BarState state = BarState.None, System.Action onComplete = null, float timeOverride = 0f)
        {
            if(state != BarState.None)
            {
                SetState(state);
            }

            _ProgressBar.AnimateWithText(current, target, required, onComplete, timeOverride);
        }

        /// <summary>
        /// Stops coroutines on both the inner bar and this component.
        /// </summary>
        public void Stop()
        {
            if (_ProgressBar != null)
            {
                _ProgressBar.StopAllCoroutines();
            }

            StopAllCoroutines();
        }

        /// <summary>
        /// Resetting to None first makes SetState fully replay the clip and sprite for the stored
        /// state.
        /// </summary>
        private void OnEnable()
        {
            BarState oldState = _currentState;
            _currentState = BarState.None;
            SetState(oldState);
        }

        /// <summary>
        /// Returns before storing the state when no Animation is assigned, so State keeps its old
        /// value. Blue is the sprite for Idle, None and any unknown state; both upgradable states
        /// use green, and Max uses orange.
        /// </summary>
        private void SetState(BarState state)
        {
            if (_StateAnimation == null)
            {
                return;
            }

            _currentState = state;

            string spriteName = SPRITE_BAR_BLUE;
            switch (state)
            {
                case BarState.Idle:
                    _StateAnimation.Play(ANIM_STATE_IDLE);
                    spriteName = SPRITE_BAR_BLUE;
                    break;
                case BarState.Upgradable:
                    _StateAnimation.Play(ANIM_STATE_UPGRADABLE);
                    spriteName = SPRITE_BAR_GREEN;
                    break;
                case BarState.UpgradableLoop:
                    _StateAnimation.Play(ANIM_STATE_UPGRADABLE_LOOP);
                    spriteName = SPRITE_BAR_GREEN;
                    break;
                case BarState.Max:
                    _StateAnimation.Play(ANIM_STATE_MAX);
                    spriteName = SPRITE_BAR_ORANGE;
                    break;
                default:
                    _StateAnimation.Play(ANIM_STATE_IDLE);
                    spriteName = SPRITE_BAR_BLUE;
                    break;
            }

            // The sprite is swapped only when an image is assigned and the sprite manager instance
            // exists.
            if (_BarImage != null && HailSpriteManager.Instance != null)
            {
                _BarImage.sprite = HailSpriteManager.Instance.GetSprite("HailAtlas_Global", spriteName);
            }
        }

        public void SetText(string text)
        {
            if (_ProgressBar != null)
            {
                _ProgressBar.Text = text;
            }
        }
    }
}
