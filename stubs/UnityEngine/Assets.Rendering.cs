// Stand-in for the Unity engine's render textures, shaders and materials: a render texture is made
// on Create (or when drawn into) until Release; the global shader keywords and a material's values
// are kept.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Shader
	{
		private static readonly HashSet<string> _globalKeywords = new HashSet<string>();

		public static void EnableKeyword(string keyword) { _globalKeywords.Add(keyword); }
		public static void DisableKeyword(string keyword) { _globalKeywords.Remove(keyword); }
	}

	public partial class RenderTexture
	{
		private bool _created;
		public FilterMode filterMode = FilterMode.Bilinear;

		public bool Create()
		{
			_created = true;
			return true;
		}

		public bool IsCreated()
		{
			return _created;
		}

		public void Release()
		{
			_created = false;
		}
	}

	public partial class Material
	{
		public Material(Material source)
		{
			shader = source != null ? source.shader : null;
			if (source != null)
			{
				foreach (KeyValuePair<string, object> p in source._properties) _properties[p.Key] = p.Value;
			}
		}

		public void SetTexture(string name, Texture value) { _properties[name] = value; }
		public void SetVector(string name, Vector4 value) { _properties[name] = value; }
		public void SetColor(string name, Color value) { _properties[name] = value; }
	}
}
