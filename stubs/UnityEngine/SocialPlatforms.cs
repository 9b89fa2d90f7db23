// Stand-in for the Unity engine's Social API: no game service is signed in here, so signing in
// answers false and nothing is reported.
using System;

namespace UnityEngine.SocialPlatforms
{
	public interface ILocalUser
	{
		bool authenticated { get; }
		string userName { get; }
		void Authenticate(Action<bool> callback);
	}

	internal class LocalUser : ILocalUser
	{
		public bool authenticated { get { return false; } }
		public string userName { get { return string.Empty; } }

		public void Authenticate(Action<bool> callback)
		{
			callback(false);
		}
	}
}

namespace UnityEngine
{
	public static class Social
	{
		public static SocialPlatforms.ILocalUser localUser { get; } = new SocialPlatforms.LocalUser();

		public static void ReportProgress(string achievementID, double progress, Action<bool> callback)
		{
			if (callback != null) callback(false);
		}
	}
}
