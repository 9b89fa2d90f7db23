// Stand-in for the Facebook SDK for Unity (Facebook.Unity): no Facebook service here, so it initialises
// at once, nobody is logged in, a login comes back cancelled, and app events are logged and kept.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Facebook.Unity
{
	public delegate void InitDelegate();

	public delegate void HideUnityDelegate(bool isUnityShown);

	public delegate void FacebookDelegate<T>(T result);

	public interface ILoginResult
	{
		string Error { get; }
		AccessToken AccessToken { get; }
	}

	public class AccessToken
	{
		public string TokenString { get; private set; }
	}

	public static class FB
	{
		/// <summary>The app events logged so far, as "name value {parameters}".</summary>
		public static readonly List<string> AppEvents = new List<string>();

		public static bool IsInitialized { get; private set; }

		public static bool IsLoggedIn
		{
			get { return false; }
		}

		public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
		{
			IsInitialized = true;
			onInitComplete?.Invoke();
		}

		public static void ActivateApp()
		{
			Debug.Log("Facebook: app activated");
		}

		public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
		{
			Debug.Log("Facebook: no sign-in service here, login cancelled");
			callback?.Invoke(new LoginResult());
		}

		public static void LogAppEvent(string logEvent, float? valueToSum, Dictionary<string, object> parameters)
		{
			string line = logEvent + " " + valueToSum + " {" + string.Join(", ", (parameters ?? new Dictionary<string, object>()).Select(p => p.Key + "=" + p.Value)) + "}";
			AppEvents.Add(line);
			Debug.Log("Facebook: app event " + line);
		}

		/// <summary>A cancelled login: no error and no token.</summary>
		private sealed class LoginResult : ILoginResult
		{
			public string Error { get { return null; } }
			public AccessToken AccessToken { get { return null; } }
		}
	}
}
