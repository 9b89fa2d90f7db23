// Stand-in for the Google Play Games plug-in (GooglePlayGames, .BasicApi): no Play Games service here,
// so activation succeeds and asking for a server auth code answers that nobody is signed in.
using System;
using GooglePlayGames.BasicApi;
using UnityEngine;

namespace GooglePlayGames
{
	public class PlayGamesPlatform
	{
		public static PlayGamesPlatform Instance { get; } = new PlayGamesPlatform();

		public static PlayGamesPlatform Activate()
		{
			Debug.Log("Play Games: activated");
			return Instance;
		}

		public void GetServerAuthCode(Action<CommonStatusCodes, string> callback)
		{
			callback(CommonStatusCodes.SignInRequired, null);
		}
	}
}

namespace GooglePlayGames.BasicApi
{
	public enum CommonStatusCodes
	{
		Success = 0,
		SignInRequired = 4
	}
}

// UserService and ClientManager import these two namespaces of the plug-in and use nothing from them.
namespace GooglePlayGames.Native
{
	public class NativeClient
	{
	}
}

namespace GooglePlayGames.BasicApi.SavedGame
{
	public interface ISavedGameClient
	{
	}
}
