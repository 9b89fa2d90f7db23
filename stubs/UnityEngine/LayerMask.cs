// Stand-in for the Unity engine's LayerMask: the project's layers by name (Unity's built-in ones,
// then the user layers from 8).
using System;

namespace UnityEngine
{
	public struct LayerMask
	{
		private static readonly string[] Layers = { "Default", "TransparentFX", "Ignore Raycast", "", "Water", "UI", "", "",
			"Character", "DoNotRender", "DoNotRenderCharacter" };

		public static int NameToLayer(string layerName)
		{
			return string.IsNullOrEmpty(layerName) ? -1 : Array.IndexOf(Layers, layerName);
		}
	}
}
