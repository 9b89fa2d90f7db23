// Stand-in for the Fyber plug-in (FyberPlugin): it starts, and with no ad network here it has no offer
// to show.
using UnityEngine;

namespace FyberPlugin
{
	public class Fyber
	{
		private readonly string _appId;
		private string _userId;

		private Fyber(string appId)
		{
			_appId = appId;
		}

		public static Fyber With(string appId)
		{
			return new Fyber(appId);
		}

		public Fyber WithUserId(string userId)
		{
			_userId = userId;
			return this;
		}

		public Fyber WithSecurityToken(string securityToken)
		{
			return this;
		}

		public Fyber WithManualPrecaching()
		{
			return this;
		}

		public Settings Start()
		{
			Debug.Log("Fyber: started for app " + _appId + ", user " + _userId + "; no offers here");
			return new Settings();
		}
	}

	public class Settings
	{
	}
}
