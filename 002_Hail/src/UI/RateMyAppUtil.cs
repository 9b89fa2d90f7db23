/*
 * Static helpers that gate and open the rate-my-app popup. Flag records that a prompt is wanted;
 * Trigger returns early when the feature is off or already complete, else opens the window only if
 * the user's league reaches rma_min_league and the per-user cooldown in PlayerPrefs has run out,
 * then clears the flag. The window's callbacks come back here: UpdateRMAProgress marks completion
 * or restarts the cooldown, GoToRateApp opens the rate link, and GoToGiveFeedback opens the
 * feedback link or the Helpshift FAQ.
 */
namespace UI
{
    using System;
    using Hail.UI;
    using BELNEZA.Client;
    using UnityEngine;

    public class RateMyAppUtil
    {
        #region Core functionality
        public static bool Enabled
        {
            get
            {
                // Off when game data disables the feature or once settings record it as complete.
                return GamedataManager.Instance.Gamedata.Constants.IsRMAEnabled() && !IsRMAComplete();
            }
            private set { }
        }

        /// <summary>
        /// Kept only in memory, so a flag not consumed by Trigger is lost when the app restarts.
        /// </summary>
        private static bool _showRateMyApp = false;

        public static void Flag()
        {
            _showRateMyApp = true;
        }

        public static bool IsFlagged()
        {
            return _showRateMyApp;
        }

        public static void Trigger()
        {
            if (!Enabled)
            {
                return;
            }

            if (_showRateMyApp && CanStartRMASequence())
			{
                StartRateMyApp();
            }

            // Cleared even when the league or cooldown check failed, so each Flag gives at most
            // one chance to open the window.
            _showRateMyApp = false;
        }

        private static bool CanStartRMASequence()
        {
            if (!Enabled)
            {
                return false;
            }

            // The league threshold comes from game data and defaults to 0 when the constant is
            // missing.
            if (ClientManager.Instance.UserStat.League < (int)GamedataManager.Instance.Gamedata.Constants.GetIntConstant("rma_min_league", 0))
            {
                return false;
            }

            var userId = ClientManager.Instance.User.Id;
            // No stored timestamp means the user never chose Later, Close or Feedback, so the
            // prompt may open at once.
            if (!PlayerPrefs.HasKey(RMA_USER_PREFS_TIMER_KEY + userId))
            {
                return true;
            }

            // Example: stored time 1000 and a timer amount of 24 hours gives an expiry of 1000 +
            // 86400, so the prompt is allowed from UTC time 87400 on.
            var timeLeft = GetExpireTime(userId) - ClientManager.Instance.GetUTCTime();
            if (timeLeft <= 0)
            {
                return true;
            }
            
            return false;
        }

        public static void UpdateRMAProgress(bool isComplete)
        {
            if (isComplete)
            {
                // Complete RMA
                SettingsManager.Instance.CompleteRateMyApp();
            }
            else
            {
                // Keyed by user id, so each account on the device keeps its own cooldown start.
                PlayerPrefs.SetFloat(RMA_USER_PREFS_TIMER_KEY + ClientManager.Instance.User.Id, (float)ClientManager.Instance.GetUTCTime());
            }

            // Flushes PlayerPrefs at once so the choice survives an app kill.
            PlayerPrefs.Save();
        }

        private const string RMA_USER_PREFS_TIMER_KEY = "RMA_USER_PREFS_TIMER_KEY";

        private static double GetExpireTime(string userId)
        {
            // A missing key falls back to now, giving an expiry one cooldown from now.
            return PlayerPrefs.GetFloat(RMA_USER_PREFS_TIMER_KEY + userId, (float)ClientManager.Instance.GetUTCTime()) + GetRMACooldownValue();
        }

        private static float GetRMACooldownValue()
        {
            // The game-data timer is in hours and is converted to seconds for comparison with UTC
            // seconds.
            return GamedataManager.Instance.Gamedata.Constants.GetRMATimerAmount() * Hail.Constants.TimeConstants.SECONDS_IN_HOUR;
        }

        public static bool IsRMAComplete()
        {
            return SettingsManager.Instance.Settings.RateMyAppComplete;
        }
        #endregion

        #region Rate My App
        private static void StartRateMyApp()
        {
            // The three callbacks map the window's buttons back here: Later and Close pass false,
            // Never passes true, Rate and Feedback go to the helpers below.
            var widget = WindowsManager.Open<RateMyAppController>("Hail/0.0_Global/12_RateMyApp");
            widget.Init(
                UpdateRMAProgress,      // Update the RMA status
                GoToRateApp,            // Open Store
                GoToGiveFeedback        // Open Feedback
            );
        }
        #endregion

        #region Defaults
        private const string URL_DEFAULT_RATE = "https://play.google.com/store/apps/details?id=com.example.arenagame";
        private const string URL_DEFAULT_FEEDBACK = "https://community.example/feedback";

        private const string URL_DEFAULT_ANDROID_RATE = "market://details?id=com.example.arenagame";
        private const string URL_DEFAULT_ANDROID_FEEDBACK = "https://community.example/feedback";
        
        private const string URL_DEFAULT_IOS_RATE = "https://itunes.apple.com/WebObjects/MZStore.woa/wa/viewContentsUserReviews?id=0000000000&pageNumber=0&sortOrdering=2&type=Purple+Software&mt=8";
        private const string URL_DEFAULT_IOS_FEEDBACK = "https://community.example/feedback";
        #endregion

        #region Helpshift SDK
        private static void OpenHelpshift()
        {
            var helpshift = Helpshift.HelpshiftSdk.getInstance();

            // Showing the standard faq flow
            if (helpshift != null)
            {
                var facOption = new System.Collections.Generic.Dictionary<string, object>();
                facOption.Add("enableContactUs", "after_marking_answer_unhelpful"); //enable this option to show conversation flow after marking answer unhelpful/answer rejected.
                facOption.Add("showSearchOnNewConversation", "yes"); // Enable this option to show faqs in search results when a conversation is resumed.
                facOption.Add("showConversationResolutionQuestion", "no"); // Enable helpshift flow to ask user if found their issue helpful on conversation ends
                facOption.Add("enableInAppNotification", "yes"); // Enable this option to show full screen notification banner

                facOption.Add("enableDefaultFallbackLanguage", "no");

                // METADATA

                // User Profile
                var metadata = new System.Collections.Generic.Dictionary<string, object>();
                metadata.Add("User Id", ClientManager.Instance.User.Id);
                metadata.Add("User Name", ClientManager.Instance.User.Nickname);
                var installDate = ConvertUTCToString(ClientManager.Instance.User.CreatedAt);
                metadata.Add("Install Date", installDate);

                // User Economy
                metadata.Add("Premium Currency", ClientManager.Instance.UserStat.TotalPremiumCurrency);
                string currency = string.Empty;
                // The currency code comes from the first listed product's store info and stays
                // empty when there are no products or no info.
                if (ProductsManager.Instance.Products.Count > 0)
                {
                    var product = ProductsManager.Instance.Products[0];
                    if (product != null && product.ProductInfo != null)
                    {
                        currency = product.ProductInfo.currency;
                    }
                }
                metadata.Add("IAP Currency", ClientManager.Instance.UserStat.IAPCurrency.ToString() + "(" + currency + ")");

                // User Purchases
                var lastIAP = ConvertUTCToString((int)ClientManager.Instance.UserStat.LastIAP);
                metadata.Add("Last purchase date", lastIAP);

                facOption.Add("hs-custom-metadata", metadata);

                helpshift.showFAQs(facOption);
            }
        }

        private static string ConvertUTCToString(int utcSeconds)
        {
            // Adds the seconds to the Unix epoch in UTC; 86400 gives one day after the epoch,
            // formatted with the "G" pattern of the current culture.
            var DateTimeFromUTC = (new System.DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc)).AddSeconds(utcSeconds);
            return DateTimeFromUTC.ToString("G");
        }
		#endregion

		#region Externals
		public static string GetRateLinkAndroid()
		{
			var url = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("rma_url_android_rate");
			// An empty game-data value falls back to the built-in rate link.
			if (string.IsNullOrEmpty(url))
			{
				url = URL_DEFAULT_ANDROID_RATE;
			}
			return url;
		}

		public static string GetFeedbackLinkAndroid()
		{
			var url = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("rma_url_android_feedback");
			// No default here: an empty value makes GoToGiveFeedback open Helpshift instead.
			return url;
		}

		public static string GetRateLinkIOS()
		{
			var url = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("rma_url_ios_rate");
			if (string.IsNullOrEmpty(url))
			{
				url = URL_DEFAULT_IOS_RATE;
			}
			return url;
		}

		public static string GetFeedbackLinkIOS()
		{
			var url = GamedataManager.Instance.Gamedata.Constants.GetStringConstant("rma_url_ios_feedback");
			return url;
		}

        public static void GoToRateApp()
        {
            // Rating marks the prompt complete before the link opens, so Enabled is false from
            // then on.
            UpdateRMAProgress(true);
            UnityEngine.Application.OpenURL(GetRateLinkAndroid());
        }

        public static void GoToGiveFeedback()
        {
            // Feedback only restarts the cooldown, so the prompt can return after it expires.
            UpdateRMAProgress(false);
            var url = GetFeedbackLinkAndroid();
            if (string.IsNullOrEmpty(url))
            {
                OpenHelpshift();
            }
            else
            {
                UnityEngine.Application.OpenURL(url);
            }
        }
        #endregion
    }
}
