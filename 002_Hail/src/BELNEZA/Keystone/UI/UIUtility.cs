using UnityEngine;

namespace BELNEZA.Keystone.UI
{
	public static class UIUtility
	{
		/// <summary>
		/// Puts the child under the parent, stretched to fill it exactly.
		/// </summary>
		public static void ExpandToParent(Transform parent, RectTransform child)
		{
			child.SetParent(parent, false);
			child.anchorMin = Vector2.zero;
			child.anchorMax = Vector2.one;
			child.offsetMin = Vector2.zero;
			child.offsetMax = Vector2.zero;
			child.localScale = Vector3.one;
		}

		/// <summary>
		/// Destroys every child of the parent (at the end of the frame, as Destroy does).
		/// </summary>
		public static void ClearChildren(Transform parent)
		{
			foreach (Transform child in parent)
			{
				Object.Destroy(child.gameObject);
			}
		}
	}
}
