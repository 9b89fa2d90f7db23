using UnityEngine;

public static class HailUtils
{
	/// <summary>Shows or hides an object by its renderers, leaving it and its scripts running.</summary>
	public static void ShowGameObject(GameObject go, bool show)
	{
		if (go == null)
			return;
		foreach (Renderer r in go.GetComponentsInChildren<Renderer>(true))
			r.enabled = show;
	}
}
