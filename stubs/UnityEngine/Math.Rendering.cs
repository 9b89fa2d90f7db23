// Stand-in for the Unity engine's vector maths, what the mesh and light code calls.
namespace UnityEngine
{
	public partial struct Vector3
	{
		/// <summary>Makes normal unit length, and tangent unit length and at right angles to it.</summary>
		public static void OrthoNormalize(ref Vector3 normal, ref Vector3 tangent)
		{
			normal = Normalize(normal);
			tangent = Normalize(tangent - Project(tangent, normal));
		}
	}

	public partial struct Vector4
	{
		public void Set(float newX, float newY, float newZ, float newW)
		{
			x = newX;
			y = newY;
			z = newZ;
			w = newW;
		}
	}
}
