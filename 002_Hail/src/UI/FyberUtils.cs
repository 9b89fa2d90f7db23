using UnityEngine;

namespace UI
{
	/// <summary>
	/// Whether the Fyber offer walls and videos run: only on the phones' platforms.
	/// </summary>
	public static class FyberUtils
	{
		public static bool IsFyberEnabled()
		{
			return Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer;
		}

		public static bool IsFyberPrecachingEnabled()
		{
			return IsFyberEnabled();
		}
	}
}
