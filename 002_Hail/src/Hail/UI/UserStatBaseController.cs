/*
 * Shows an integer stat in a pulsing text label, either set at once or counted up over time. Both
 * Set and SetAnimated first end any running count-up and run its pending callback, so that
 * callback is not lost when a new value arrives.
 */
using UnityEngine;

namespace Hail.UI
{
    public class UserStatBaseController : MonoBehaviour
    {
        [SerializeField] protected PulseTextController _Text;

        public UIFXController FxTarget;

        /// <summary>
        /// True only while a count-up started by SetAnimated is running.
        /// </summary>
        internal bool Animating;

        private System.Action _onComplete;

        protected int _currentValue;

        public int Value
        {
            get
            {
                return _currentValue;
            }
        }

        public virtual void Set(int newValue, bool pulse = false, bool fromAnim = false)
        {
            if(Animating)
            {
                _Text.Stop();
                _Text.StopAllCoroutines();

                if(_onComplete != null) _onComplete();
                _onComplete = null;
            }

            Animating = false;

            // The progress sound plays only for a changed value that comes from an animated
            // update.
            if(newValue != _currentValue && fromAnim)
            {
                AudioManager.Instance.PlayFromAudioBank("ui_progress");
            }

            _Text.SetText(newValue.ToString(), pulse);
            _currentValue = newValue;
        }

        public virtual void SetAnimated(int newValue, float duration = 1f, float delay = 0f, System.Action onComplete = null)
        {
            if(Animating)
            {
                _Text.Stop();
                _Text.StopAllCoroutines();

                if(_onComplete != null) _onComplete();
                _onComplete = null;
            }

            _onComplete = onComplete;

            // Only increases are animated. An equal or lower value is set at once, with the sound
            // if it changed, and the callback runs immediately.
            if(newValue > _currentValue)
            {
                Animating = true;

                _Text.PulseLoop();
                _Text.Animate(_currentValue, newValue, () => 
                    {
                        _Text.Stop();
                        Animating = false;

                        if(_onComplete != null) _onComplete();
                    }, duration, delay);
            }
            else
            {
                Set(newValue, false, true);

                Animating = false;
                if(_onComplete != null) _onComplete();
            }

            // Value reports the target at once, even while the text is still counting up.
            _currentValue = newValue;
        }
    }
}
