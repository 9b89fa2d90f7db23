// Stand-in for the Unity engine's Transform matrices (local to world and back).
namespace UnityEngine
{
	public partial class Transform
	{
		public Matrix4x4 localToWorldMatrix
		{
			get { return Matrix4x4.TRS(position, rotation, lossyScale); }
		}

		public Matrix4x4 worldToLocalMatrix
		{
			get
			{
				Vector3 s = lossyScale;
				Vector3 inv = new Vector3(s.x != 0f ? 1f / s.x : 0f, s.y != 0f ? 1f / s.y : 0f, s.z != 0f ? 1f / s.z : 0f);
				return Matrix4x4.Scale(inv) * Matrix4x4.Rotate(Quaternion.Inverse(rotation)) * Matrix4x4.Translate(position * -1f);
			}
		}
	}
}
