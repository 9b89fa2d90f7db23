/*
 * Reports client-side analytics events such as button clicks, low frame rate or CPU, snapshot
 * restores, command timing and start-time mismatches. Each report builds an AnalyticsEvent with a
 * type string and an e_object payload and passes it to Send. Send forwards the event to
 * ClientManager only once game data with a Telemetry section is loaded. The static Instance is set
 * in Awake, so callers need the component to have awoken first. The low frame rate and low CPU
 * reports are each latched by a public flag after one successful send.
 */
using UnityEngine;
using UnityEngine.UI;

using BELNEZA.Client;

namespace BELNEZA.Telemetry
{
    public class TelemetryManager : MonoBehaviour
    {
        private static TelemetryManager _this = null;
        public static TelemetryManager Instance { get { return _this; } }

        void Awake()
        {
            _this = this;
        }

        void Start()
        {
        }

        /// <summary>
        /// Returns true only when the event was handed to ClientManager; while GamedataManager, its
        /// Gamedata or its Telemetry is missing, it returns false and the event is dropped rather
        /// than queued.
        /// </summary>
        public bool Send(AnalyticsEvent e)
        {
            if (GamedataManager.Instance != null && GamedataManager.Instance.Gamedata != null && GamedataManager.Instance.Gamedata.Telemetry != null)
            {
                bool send = true;
                if (send)
                {
                    ClientManager.Instance.SendAnalytics(e);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The first TextMeshProUGUI label under the button becomes the event object, so buttons
        /// with no label or empty text are not reported.
        /// </summary>
        public void ButtonPressed(UnityEngine.UI.Button b)
        {
            if (b == null)
                return;

            TMPro.TextMeshProUGUI _text = b.GetComponentInChildren<TMPro.TextMeshProUGUI>();
            if (_text == null || _text.text == null || _text.text.Length == 0)
                return;

            AnalyticsEvent e = new AnalyticsEvent();
            e.eventType = "button";
            e.e_object = _text.text;
            Send(e);
        }

        /// <summary>
        /// Stays false if Send fails, so a later call retries; once true, further low frame rate
        /// reports are ignored until something resets it.
        /// </summary>
        public bool FPSTriggered = false;
        public void ReportLowFramerate(float framerate)
        {
            if (FPSTriggered == true)
                return;

            AnalyticsEvent e = new AnalyticsEvent();
            e.eventType = "LOW_FPS";
            e.e_object = framerate.ToString();

            // Appends the active render profile id after a comma, so a framerate of 24.5 gives
            // "24.5" or "24.5," followed by that id.
            RenderProfile profile = RenderProfileManager.GetActiveProfile();
            if (profile != null)
                e.e_object += "," + profile._id;   

            if (Send(e))
                FPSTriggered = true;
        }

        public enum TelemetryType
        {
            DISCONNECTED,
            CONNECTING,
            CONNECTED
        }

        /// <summary>
        /// Works like FPSTriggered: it is set only after a successful send and blocks later low CPU
        /// reports.
        /// </summary>
        public bool CPUTriggered = false;
        public void ReportLowCPU(double cpuDelay)
        {
            if (CPUTriggered == true)
                return;

            AnalyticsEvent e = new AnalyticsEvent();
            e.eventType = "LOW_CPU";
            e.e_object = cpuDelay.ToString();

            if (Send(e))
                CPUTriggered = true;
        }

        public void ReportRestoreSnapshot(int tick)
        {
            AnalyticsEvent e = new AnalyticsEvent();
            e.eventType = "RESTORE_SNAPSHOT";
            e.e_object = tick.ToString();
            Send(e);
        }

        public void ReportShortMana(string matchID)
        {
            AnalyticsEvent e = new AnalyticsEvent();
            e.eventType = "SHORT_MANA";
            e.e_object = matchID;
            Send(e);
        }

        public void ReportMissedCommand()
        {
            // No payload is set, so e_object keeps whatever default AnalyticsEvent gives it.
            AnalyticsEvent e = new AnalyticsEvent();
            e.eventType = "MISSED_COMMAND";
            Send(e);
        }

        public void ReportLateCommand(int diff)
        {
            AnalyticsEvent e = new AnalyticsEvent();
            e.eventType = "LATE_COMMAND";
            e.e_object = diff.ToString();
            Send(e);
        }

        public void ReportStartTimeDesync(string matchId, double clientTime, double serverTime)
        {
            AnalyticsEvent e = new AnalyticsEvent();
            e.eventType = "STARTTIME_DESYNC";
            // Hand-builds a JSON-shaped payload: matchId "m1" with times 10 and 12 gives
            // {"matchId":"m1", "clientTime":10, "serverTime":12}.
            e.e_object = "{\"matchId\":\"" + matchId + "\", \"clientTime\":" + clientTime.ToString() + ", \"serverTime\":" + serverTime.ToString() + "}";
            Send(e);
        }
    }
}
