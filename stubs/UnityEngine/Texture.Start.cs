// Stand-in for the Unity engine's texture wrap mode: kept, nothing is sampled.
namespace UnityEngine
{
	public enum TextureWrapMode { Repeat = 0, Clamp = 1, Mirror = 2, MirrorOnce = 3 }

	public partial class Texture
	{
		public TextureWrapMode wrapMode { get; set; }
	}
}

namespace UnityEngine
{
	/// <summary>An image file's bytes are kept as they are (PNG sizes are read), not decoded.</summary>
	public partial class Texture2D
	{
		private byte[] _encoded;

		public bool LoadImage(byte[] data)
		{
			if (data == null || data.Length == 0) return false;
			_encoded = data;
			if (data.Length >= 24 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
			{
				width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
				height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
			}
			return true;
		}

		public byte[] EncodeToPNG()
		{
			return _encoded ?? new byte[0];
		}
	}
}
