using UnityEngine;

namespace BELNEZA.Keystone.UI
{
	/// <summary>SetActive that does nothing on a missing object and only when the state changes.</summary>
	public static class SafeSetActiveExtension
	{
		public static void SafeSetActive(this GameObject go, bool active)
		{
			if (go != null && go.activeSelf != active)
				go.SetActive(active);
		}

		public static void SafeSetActive(this Component c, bool active)
		{
			if (c != null)
				c.gameObject.SafeSetActive(active);
		}
	}
}
