// Stand-in for the Unity engine's global shader keywords: kept as a set, nothing is drawn.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Shader
	{
		private static readonly HashSet<string> _globalKeywords = new HashSet<string>();

		public static void EnableKeyword(string keyword)
		{
			_globalKeywords.Add(keyword);
		}

		public static void DisableKeyword(string keyword)
		{
			_globalKeywords.Remove(keyword);
		}
	}
}
