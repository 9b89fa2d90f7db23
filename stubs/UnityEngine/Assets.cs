// Stand-in for the Unity engine's assets (Sprite, Texture, Texture2D, RenderTexture, Material,
// Shader, TextAsset, AudioClip): plain objects that keep their values; nothing is drawn or played.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Texture : Object
	{
		public int width;
		public int height;
	}

	public partial class Texture2D : Texture
	{
		private Color[] _pixels;

		public Texture2D(int width, int height)
		{
			this.width = width;
			this.height = height;
			_pixels = new Color[width * height];
		}

		public void SetPixels(Color[] colors)
		{
			_pixels = (Color[])colors.Clone();
		}

		public void Apply()
		{
		}
	}

	public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, Default = 7 }

	public partial class RenderTexture : Texture
	{
		public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
		{
			this.width = width;
			this.height = height;
		}
	}

	public class Sprite : Object
	{
		public Texture2D texture { get; internal set; }
		public Rect rect { get; internal set; }
		public Vector2 pivot { get; internal set; }

		public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
		{
			return new Sprite { texture = texture, rect = rect, pivot = pivot, name = texture != null ? texture.name : "" };
		}
	}

	public partial class Shader : Object
	{
		private static readonly Dictionary<string, Shader> _shaders = new Dictionary<string, Shader>();

		/// <summary>Every name gives a shader: the same object for the same name.</summary>
		public static Shader Find(string name)
		{
			if (!_shaders.TryGetValue(name, out Shader s)) _shaders[name] = s = new Shader { name = name };
			return s;
		}
	}

	/// <summary>Keeps the properties set on it by name.</summary>
	public partial class Material : Object
	{
		private readonly Dictionary<string, object> _properties = new Dictionary<string, object>();
		public Shader shader;

		public Material(Shader shader)
		{
			this.shader = shader;
		}

		public void SetFloat(string name, float value) { _properties[name] = value; }
	}

	public class TextAsset : Object
	{
		public TextAsset(string text)
		{
			this.text = text;
		}

		public string text { get; }
	}

	public class AudioClip : Object
	{
	}
}
