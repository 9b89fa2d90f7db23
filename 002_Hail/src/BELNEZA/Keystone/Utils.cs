using System.Collections.Generic;
using UnityEngine;

namespace BELNEZA.Keystone
{
	/// <summary>
	/// Helpers for the boot object and for finding objects by name under a root.
	/// </summary>
	public static class Utils
	{
		static readonly Dictionary<KeyValuePair<GameObject, string>, GameObject> _findCache = new Dictionary<KeyValuePair<GameObject, string>, GameObject>();

		/// <summary>Returns the component T on go, adding it first when go has none.</summary>
		public static T RegisterComponent<T>(GameObject go) where T : Component
		{
			T component = go.GetComponent<T>();
			return component != null ? component : go.AddComponent<T>();
		}

		/// <summary>
		/// The first object named name under root (root included), depth first; remembered per root
		/// when useCache is set, until PurgeFindCache or until it is destroyed.
		/// </summary>
		public static GameObject FindGameObject(string name, GameObject root, bool useCache = true, bool includeInactive = false)
		{
			if (root == null) {
				return null;
			}
			var key = new KeyValuePair<GameObject, string>(root, name);
			GameObject found;
			if (useCache && _findCache.TryGetValue(key, out found) && found != null) {
				return found;
			}
			found = Find(root.transform, name, includeInactive);
			if (useCache && found != null) {
				_findCache[key] = found;
			}
			return found;
		}

		static GameObject Find(Transform t, string name, bool includeInactive)
		{
			if (!includeInactive && !t.gameObject.activeSelf) {
				return null;
			}
			if (t.name == name) {
				return t.gameObject;
			}
			for (int i = 0; i < t.childCount; i++) {
				GameObject found = Find(t.GetChild(i), name, includeInactive);
				if (found != null) {
					return found;
				}
			}
			return null;
		}

		public static void PurgeFindCache()
		{
			_findCache.Clear();
		}

		public static void SetLayer(Transform t, int layer, bool includeChildren)
		{
			t.gameObject.layer = layer;
			if (includeChildren) {
				for (int i = 0; i < t.childCount; i++) {
					SetLayer(t.GetChild(i), layer, true);
				}
			}
		}

		public static string GetOperatingSystem()
		{
			return SystemInfo.operatingSystem;
		}

		/// <summary>The debug menus size their own fonts from the screen each frame; nothing else to update.</summary>
		public static void DebugFontUpdate()
		{
		}
	}
}
