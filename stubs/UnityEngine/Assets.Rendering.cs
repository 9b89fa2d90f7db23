// Stand-in for the Unity engine's render textures and materials, what the post effects call: a
// render texture is made on Create (or when drawn into) until Release; a material keeps its values.
namespace UnityEngine
{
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
				foreach (System.Collections.Generic.KeyValuePair<string, object> p in source._properties) _properties[p.Key] = p.Value;
			}
		}

		public void SetTexture(string name, Texture value) { _properties[name] = value; }
		public void SetVector(string name, Vector4 value) { _properties[name] = value; }
		public void SetColor(string name, Color value) { _properties[name] = value; }
	}
}
