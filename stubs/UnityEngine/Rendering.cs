// Stand-in for the Unity engine's rendering (Mesh, MeshFilter, Renderer, MeshRenderer, Graphics,
// Matrix4x4, primitives): plain components that keep their values; nothing is drawn. A renderer
// counts as seen while it is enabled on an active object, and tells its object so
// (OnBecameVisible, OnBecameInvisible) as the engine does after culling.
using System.Collections.Generic;
using UnityEngine.Rendering;
using N = System.Numerics.Matrix4x4;

namespace UnityEngine.Rendering
{
	public enum ShadowCastingMode { Off = 0, On = 1, TwoSided = 2, ShadowsOnly = 3 }
}

namespace UnityEngine
{
	public enum PrimitiveType { Sphere = 0, Capsule = 1, Cylinder = 2, Cube = 3, Plane = 4, Quad = 5 }

	public enum FilterMode { Point = 0, Bilinear = 1, Trilinear = 2 }

	public enum CameraClearFlags { Skybox = 1, SolidColor = 2, Depth = 3, Nothing = 4 }

	/// <summary>A transform matrix; Unity's order (column vectors) over System.Numerics' row-vector one.</summary>
	public struct Matrix4x4
	{
		private N _n;

		public static Matrix4x4 TRS(Vector3 pos, Quaternion q, Vector3 s)
		{
			return new Matrix4x4 { _n = N.CreateScale(s.x, s.y, s.z) * N.CreateFromQuaternion(new System.Numerics.Quaternion(q.x, q.y, q.z, q.w)) * N.CreateTranslation(pos.x, pos.y, pos.z) };
		}

		public Matrix4x4 inverse
		{
			get { N.Invert(_n, out N r); return new Matrix4x4 { _n = r }; }
		}

		public static Matrix4x4 operator *(Matrix4x4 a, Matrix4x4 b)
		{
			return new Matrix4x4 { _n = b._n * a._n };
		}

		public Vector3 MultiplyPoint3x4(Vector3 p)
		{
			System.Numerics.Vector3 v = System.Numerics.Vector3.Transform(new System.Numerics.Vector3(p.x, p.y, p.z), _n);
			return new Vector3(v.X, v.Y, v.Z);
		}
	}

	public partial class Transform
	{
		public Matrix4x4 localToWorldMatrix { get { return Matrix4x4.TRS(position, rotation, lossyScale); } }
		public Matrix4x4 worldToLocalMatrix { get { return localToWorldMatrix.inverse; } }
	}

	public struct CombineInstance
	{
		public Mesh mesh;
		public Matrix4x4 transform;
	}

	public class Mesh : Object
	{
		private List<int[]> _subMeshes = new List<int[]> { new int[0] };

		public Vector3[] vertices = new Vector3[0];
		public Vector3[] normals = new Vector3[0];
		public Vector4[] tangents = new Vector4[0];
		public Vector2[] uv = new Vector2[0];
		public Vector2[] uv2 = new Vector2[0];
		public Color[] colors = new Color[0];

		public int vertexCount { get { return vertices.Length; } }
		public bool isReadable { get { return true; } }

		internal Mesh Copy()
		{
			Mesh m = (Mesh)MemberwiseCopy();
			m._subMeshes = new List<int[]>(_subMeshes);
			return m;
		}

		public int subMeshCount
		{
			get { return _subMeshes.Count; }
			set { while (_subMeshes.Count < value) _subMeshes.Add(new int[0]); if (value < _subMeshes.Count) _subMeshes.RemoveRange(value, _subMeshes.Count - value); }
		}

		public int[] triangles
		{
			get { List<int> all = new List<int>(); foreach (int[] s in _subMeshes) all.AddRange(s); return all.ToArray(); }
			set { _subMeshes = new List<int[]> { (int[])value.Clone() }; }
		}

		public int[] GetTriangles(int submesh)
		{
			return (int[])_subMeshes[submesh].Clone();
		}

		public void SetTriangles(int[] triangles, int submesh)
		{
			_subMeshes[submesh] = (int[])triangles.Clone();
		}

		/// <summary>Into one submesh: the vertices moved by each instance's matrix, the triangles renumbered.</summary>
		public void CombineMeshes(CombineInstance[] combine)
		{
			List<Vector3> verts = new List<Vector3>();
			List<int> tris = new List<int>();
			foreach (CombineInstance c in combine)
			{
				if (c.mesh == null) continue;
				foreach (int t in c.mesh.triangles) tris.Add(t + verts.Count);
				foreach (Vector3 v in c.mesh.vertices) verts.Add(c.transform.MultiplyPoint3x4(v));
			}
			vertices = verts.ToArray();
			triangles = tris.ToArray();
		}
	}

	public class MeshFilter : Component
	{
		public Mesh sharedMesh;

		/// <summary>The mesh of this filter alone: a copy of the shared one the first time it is asked for.</summary>
		public Mesh mesh
		{
			get
			{
				if (_own == null || _own != sharedMesh)
				{
					_own = sharedMesh != null ? sharedMesh.Copy() : new Mesh();
					sharedMesh = _own;
				}
				return _own;
			}
			set { _own = sharedMesh = value; }
		}

		private Mesh _own;
	}

	public class Renderer : Behaviour
	{
		public Material[] sharedMaterials = new Material[0];
		public int lightmapIndex = -1;
		public Vector4 lightmapScaleOffset = new Vector4(1f, 1f, 0f, 0f);
		public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
		public bool receiveShadows = true;
		private bool _seen;

		public Material sharedMaterial
		{
			get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
			set { sharedMaterials = new[] { value }; }
		}

		private void LateUpdate()
		{
			if (_seen) return;
			_seen = true;
			gameObject.SendMessage("OnBecameVisible", SendMessageOptions.DontRequireReceiver);
		}

		private void OnDisable()
		{
			if (!_seen) return;
			_seen = false;
			gameObject.SendMessage("OnBecameInvisible", SendMessageOptions.DontRequireReceiver);
		}
	}

	public class MeshRenderer : Renderer
	{
	}

	/// <summary>The legacy particle renderer.</summary>
	public class ParticleRenderer : Renderer
	{
	}

	public class MeshCollider : Component
	{
		public Mesh sharedMesh;
	}

	public sealed partial class GameObject
	{
		/// <summary>An object with the primitive's filter, renderer and collider; its mesh is blank.</summary>
		public static GameObject CreatePrimitive(PrimitiveType type)
		{
			GameObject go = new GameObject(type.ToString());
			Mesh mesh = new Mesh { name = type.ToString() };
			go.AddComponent<MeshFilter>().sharedMesh = mesh;
			go.AddComponent<MeshRenderer>();
			go.AddComponent<MeshCollider>().sharedMesh = mesh;
			return go;
		}
	}

	public static class Graphics
	{
		/// <summary>Nothing is drawn; a texture drawn into is made, as the engine makes it on use.</summary>
		public static void Blit(Texture source, RenderTexture dest)
		{
			if (dest != null) dest.Create();
		}

		public static void Blit(Texture source, RenderTexture dest, Material mat, int pass = -1)
		{
			Blit(source, dest);
		}
	}
}
