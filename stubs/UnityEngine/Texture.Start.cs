// Stand-in for the Unity engine's texture wrap mode: kept, nothing is sampled.
namespace UnityEngine
{
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

	public partial class Texture
	{
		public TextureWrapMode wrapMode { get; set; }
	}
}
