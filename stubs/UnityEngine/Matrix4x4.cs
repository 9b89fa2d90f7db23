// Stand-in for the Unity engine's Matrix4x4: the transform matrices (translation, rotation, scale)
// and their product, row-major as Unity's m<row><column>.
namespace UnityEngine
{
	public struct Matrix4x4
	{
		private float[] _m;

		private float this[int row, int col]
		{
			get { return _m == null ? (row == col ? 1f : 0f) : _m[row * 4 + col]; }
			set { if (_m == null) _m = Identity(); _m[row * 4 + col] = value; }
		}

		private static float[] Identity()
		{
			return new float[] { 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 };
		}

		public static Matrix4x4 identity
		{
			get { return new Matrix4x4 { _m = Identity() }; }
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			Matrix4x4 r = identity;
			for (int i = 0; i < 4; i++)
				for (int j = 0; j < 4; j++)
				{
					float s = 0f;
					for (int k = 0; k < 4; k++) s += a[i, k] * b[k, j];
					r[i, j] = s;
				}
			return r;
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			return new Vector3(this[0, 0] * p.x + this[0, 1] * p.y + this[0, 2] * p.z + this[0, 3],
				this[1, 0] * p.x + this[1, 1] * p.y + this[1, 2] * p.z + this[1, 3],
				this[2, 0] * p.x + this[2, 1] * p.y + this[2, 2] * p.z + this[2, 3]);
		}

		public static Matrix4x4 Translate(Vector3 v)
		{
			Matrix4x4 r = identity;
			r[0, 3] = v.x; r[1, 3] = v.y; r[2, 3] = v.z;
			return r;
		}

		public static Matrix4x4 Scale(Vector3 v)
		{
			Matrix4x4 r = identity;
			r[0, 0] = v.x; r[1, 1] = v.y; r[2, 2] = v.z;
			return r;
		}

		public static Matrix4x4 Rotate(Quaternion q)
		{
			Matrix4x4 r = identity;
			Vector3 x = q * new Vector3(1f, 0f, 0f), y = q * new Vector3(0f, 1f, 0f), z = q * new Vector3(0f, 0f, 1f);
			r[0, 0] = x.x; r[1, 0] = x.y; r[2, 0] = x.z;
			r[0, 1] = y.x; r[1, 1] = y.y; r[2, 1] = y.z;
			r[0, 2] = z.x; r[1, 2] = z.y; r[2, 2] = z.z;
			return r;
		}

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			return Translate(pos) * Rotate(q) * Scale(s);
		}
	}
}
