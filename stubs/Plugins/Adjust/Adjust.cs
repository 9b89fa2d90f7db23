// Stand-in for the Adjust SDK for Unity (com.adjust.sdk): events are logged and kept; with no Adjust
// server here no attribution ever arrives.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace com.adjust.sdk
{
	public enum AdjustEnvironment
	{
		Sandbox, Production
	}

	public enum AdjustLogLevel
	{
		Debug = 2, Assert = 6
	}

	public class AdjustAttribution
	{
		public string adid;
		public string network;
		public string adgroup;
		public string campaign;
		public string creative;
		public string clickLabel;
		public string trackerName;
		public string trackerToken;
	}

	public class AdjustConfig
	{
		internal readonly string appToken;
		internal readonly AdjustEnvironment environment;

		public AdjustConfig(string appToken, AdjustEnvironment environment)
		{
			this.appToken = appToken;
			this.environment = environment;
		}

		public void setLogLevel(AdjustLogLevel logLevel)
		{
		}

		/// <summary>
		/// This is ignored in the stub; Adjust delays the start of its first session by this many
		/// seconds.
		/// </summary>
		public void setDelayStart(double seconds)
		{
		}

		/// <summary>
		/// The delegate is dropped in this stub, so it never runs, unlike Adjust, which calls it
		/// when the attribution changes.
		/// </summary>
		public void setAttributionChangedDelegate(Action<AdjustAttribution> attributionChangedDelegate, string sceneName)
		{
		}
	}

	public class AdjustEvent
	{
		internal readonly string eventToken;
		internal readonly Dictionary<string, string> callbackParameters = new Dictionary<string, string>();

		public AdjustEvent(string eventToken)
		{
			this.eventToken = eventToken;
		}

		public void addCallbackParameter(string key, string value)
		{
			callbackParameters[key] = value;
		}
	}

	public static class Adjust
	{
		/// <summary>The events tracked so far.</summary>
		public static readonly List<AdjustEvent> TrackedEvents = new List<AdjustEvent>();

		public static void start(AdjustConfig adjustConfig)
		{
			Debug.Log("Adjust: started for " + adjustConfig.appToken + " (" + adjustConfig.environment + ")");
		}

		public static void trackEvent(AdjustEvent adjustEvent)
		{
			TrackedEvents.Add(adjustEvent);
			Debug.Log("Adjust: event " + adjustEvent.eventToken);
		}

		public static AdjustAttribution getAttribution()
		{
			return null;
		}
	}
}
