/*
 * Drives the rate-my-app window. The first choice (having fun yes or no) swaps the main group for
 * the rate group or the feedback group. Each final button appends its label to a path string, runs
 * the matching callback from Init, sends one RATE_MY_APP telemetry event with that path and closes
 * the window; for example yes then rate sends "Yes/Rate". Callbacks left null are skipped.
 */
namespace Hail.UI
{
    using BELNEZA.Telemetry;
    using UnityEngine;
    using UI;

    public class RateMyAppController : WindowController
    {
        [SerializeField] private GameObject _MainGroup;
        [SerializeField] private GameObject _RateUsGroup;
        [SerializeField] private GameObject _FeedbackGroup;

        private System.Action<bool> _updateRMA;
        private System.Action _onRate;
        private System.Action _onFeedback;
        /// <summary>
        /// Path of the user's choices, built up across the two screens, e.g. "No/Feedback" or
        /// "Yes/Later".
        /// </summary>
        private string _analytics = string.Empty;

        public void Init(System.Action<bool> updateRMA, System.Action onRate, System.Action onFeedback)
	    {
            _updateRMA = updateRMA;
            _onRate = onRate;
            _onFeedback = onFeedback;
        }

        private void ToggleScreen(GameObject obj, bool enable)
        {
            if (obj != null)
            {
                obj.SetActive(enable);
            }
        }

        public void OnHavingFunTrue()
        {
            _analytics += "Yes/";
            ToggleScreen(_MainGroup, false);
            ToggleScreen(_RateUsGroup, true);
        }

        public void OnHavingFunFalse()
        {
            _analytics += "No/";
            ToggleScreen(_MainGroup, false);
            ToggleScreen(_FeedbackGroup, true);
        }

        public void OnButtonLater()
        {
            _analytics += "Later";
            if (_updateRMA != null)
            {
                // false asks the owner to restart the cooldown; with RateMyAppUtil this stamps the
                // current time for the user.
                _updateRMA(false);
            }
            SendAnalytics();
            // base.Close is called directly so the overridden Close does not append "Close" and
            // send a second event.
            base.Close();
        }

        public void OnButtonNever()
        {
            _analytics += "Never";
            if (_updateRMA != null)
            {
                // true marks the prompt complete, which with RateMyAppUtil turns Enabled off for
                // good.
                _updateRMA(true);
            }
            SendAnalytics();
            base.Close();
        }

        public void OnButtonRate()
        {
            _analytics += "Rate";
            if (_onRate != null)
            {
                _onRate();
            }
            SendAnalytics();
            base.Close();
        }

        public void OnGiveFeedback()
        {
            _analytics += "Feedback";
            if (_onFeedback != null)
            {
                _onFeedback();
            }
            SendAnalytics();
            base.Close();
        }

        /// <summary>
        /// Overrides the base Close so dismissing records "Close" and restarts the cooldown like
        /// "Later".
        /// </summary>
        public override void Close()
        {
            _analytics += "Close";
            if (_updateRMA != null)
            {
                _updateRMA(false);
            }
            SendAnalytics();
            base.Close();
        }

        private void SendAnalytics()
        {
            AnalyticsEvent analytics = new AnalyticsEvent();
            analytics.eventType = "RATE_MY_APP";
            // The whole choice path goes out as the event object in a single event per window.
            analytics.e_object = _analytics;
            TelemetryManager.Instance.Send(analytics);
        }
    }
}
