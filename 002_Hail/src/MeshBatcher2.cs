/*
 * Merges the meshes below a GameObject into combined child meshes, one set per lightmap index,
 * then destroys the source objects. FindAndMerge walks a hierarchy and calls Batch on each object
 * whose name contains "MergeGroup". Batch collects the distinct lightmap indices and runs
 * BatchLightmapIndex for each; only after all of them does it destroy what the passes recorded in
 * renderersToRemove. Each pass moves vertices and normals into this object's local space, bakes
 * each renderer's lightmap scale-offset into the second UV set, and groups triangles into one
 * submesh per material. It also starts another child whenever 65000 vertices would be exceeded,
 * and MakeMeshChild builds each child and computes its tangents.
 */
using System.Collections.Generic;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Rendering;

public class MeshBatcher2 : MonoBehaviour
{

	/// <summary>
	/// Source mesh filters gathered across all lightmap passes of one Batch call, kept free of
	/// duplicates; cleared at the start of Batch and destroyed at its end.
	/// </summary>
	List<MeshFilter> renderersToRemove = new List<MeshFilter>();



	/// <summary>
	/// Builds per-vertex tangents from triangle positions and UVs: each triangle's UV-space
	/// directions are added to its three vertices, then each sum is made perpendicular to the
	/// vertex normal. uv, normals and scale must have an entry for every vertex.
	/// </summary>
	public static void calculateMeshTangents( Mesh mesh, Vector3[] scale)
	{
		//speed up math by copying the mesh arrays
		int[] triangles = mesh.triangles;
		Vector3[] vertices = mesh.vertices;
		Vector2[] uv = mesh.uv;
		Vector3[] normals = mesh.normals;

		//variable definitions
		int triangleCount = triangles.Length;
		int vertexCount = vertices.Length;

		Vector3[] tan1 = new Vector3[vertexCount];
		Vector3[] tan2 = new Vector3[vertexCount];
		Vector4[] tangents = new Vector4[vertexCount];

		for (long a = 0; a < triangleCount; a += 3)
		{
			long i1 = triangles[a + 0];
			long i2 = triangles[a + 1];
			long i3 = triangles[a + 2];

			Vector3 v1 = vertices[i1];
			Vector3 v2 = vertices[i2];
			Vector3 v3 = vertices[i3];

			Vector2 w1 = uv[i1];
			Vector2 w2 = uv[i2];
			Vector2 w3 = uv[i3];

			float x1 = v2.x - v1.x;
			float x2 = v3.x - v1.x;
			float y1 = v2.y - v1.y;
			float y2 = v3.y - v1.y;
			float z1 = v2.z - v1.z;
			float z2 = v3.z - v1.z;

			float s1 = w2.x - w1.x;
			float s2 = w3.x - w1.x;
			float t1 = w2.y - w1.y;
			float t2 = w3.y - w1.y;

			float r = s1 * t2 - s2 * t1;
			// A triangle whose UVs are degenerate (r is 0) adds zero vectors instead of dividing
			// by zero.
			float rr = r == 0 ? 0 : 1.0f / r;
			// Example: positions (0,0,0), (1,0,0), (0,1,0) with UVs (0,0), (1,0), (0,1) give r =
			// 1, sdir = (1,0,0) along U and tdir = (0,1,0) along V.
			Vector3 sdir = new Vector3((t2 * x1 - t1 * x2) * rr, (t2 * y1 - t1 * y2) * rr, (t2 * z1 - t1 * z2) * rr);
			Vector3 tdir = new Vector3((s1 * x2 - s2 * x1) * rr, (s1 * y2 - s2 * y1) * rr, (s1 * z2 - s2 * z1) * rr);

			tan1[i1] += sdir;
			tan1[i2] += sdir;
			tan1[i3] += sdir;

			tan2[i1] += tdir;
			tan2[i2] += tdir;
			tan2[i3] += tdir;
		}
		

		for (long a = 0; a < vertexCount; a++)
		{
			Vector3 n = normals[a];
			 Vector3 t = tan1[a];

			Vector3.OrthoNormalize (ref n, ref t);
			// Each tangent component is multiplied by the source object's local scale stored for
			// that vertex.
			tangents[a].x = t.x * scale[a].x;
			tangents[a].y = t.y * scale[a].y;
			tangents[a].z = t.z * scale[a].z;

			// w holds handedness. With normal (0,0,1) and tangent (1,0,0), the cross product is
			// (0,1,0), which points the same way as the example tdir, so w is 1; a mirrored UV
			// layout gives -1.
			tangents [a].w = (Vector3.Dot( Vector3.Cross( n, t ), tan2[a]) < 0.0f ? -1.0f : 1.0f);
		}

		mesh.tangents = tangents;
	}
	
	
	/// <summary>
	/// Re-expresses a point from aOld's local space in aNew's local space by way of world space.
	/// </summary>
	Vector3 Bake(Transform aOld, Transform aNew, Vector3 aPos)
	{
		Vector3 world = aOld.TransformPoint(aPos);
		return aNew.InverseTransformPoint(world);
	}

		

	/// <summary>
	/// Appends every enabled renderer with this lightmap index into vertex, normal, UV, colour and
	/// scale lists whose indices stay aligned, with per-material triangle strips indexing into
	/// them.
	/// </summary>
	void BatchLightmapIndex(int lightmapIndex)
	{
		MeshRenderer[] mrs = GetComponentsInChildren<MeshRenderer>();
		
		List<Material> meshRendMates = UniqueMaterialsForRenderers(mrs);
		
		MeshFilter[] mfs = GetComponentsInChildren<MeshFilter>();
		mfs = RemoveDisabledRenderersAndNoneLightmap(mfs, lightmapIndex);
		
		// Only the count of distinct materials is logged; the grouping below keeps its own
		// material list.
		Debug.LogError("UNIQUE MATERIAL = "+meshRendMates.Count);
		

		List<Vector3> finalMeshVerts = new List<Vector3>();
		List<Vector3> finalMeshNormals = new List<Vector3>();
		List<Vector2> finalMeshUVs = new List<Vector2>();
		List<Vector2> finalMeshUV2s = new List<Vector2>();
		List<Color> finalMeshColors = new List<Color>();
			List<Vector4> finalMeshTangents = new List<Vector4>();

		List<Vector3> finalMeshScales = new List<Vector3>();
		
		List<Material> materials = new List<Material>();
		List<MeshStrip> meshStrips = new List<MeshStrip>();
		
		foreach (MeshFilter mf in mfs)
		{
			for (int a = 0; a < mf.gameObject.GetComponent<Renderer>().sharedMaterials.Length; a++)
			{
				Material mat = mf.gameObject.GetComponent<Renderer>().sharedMaterials[a];
				
				// A material's position in materials matches its strip's position in meshStrips,
				// so the two lists must grow and clear together.
				if (!materials.Contains(mat))
				{
					materials.Add (mat);
					meshStrips.Add(new MeshStrip());
				}				
			}
			
			// Number of vertices already gathered, used below as the base added to this mesh's
			// triangle indices.
			int vertOff = finalMeshVerts.Count;
			
			if (mf == null || mf.sharedMesh == null) 
			{
				continue; 
			}
			
			// If this mesh would push the total past 65000 vertices, everything gathered so far is
			// first written out as its own child, and gathering restarts from zero with only this
			// mesh's materials.
			if (mf.sharedMesh.vertexCount + vertOff > 65000)
			{
			
				Debug.LogError ("VERT COUNT EXCEEDED..");
				MakeMeshChild("MeshLightmapIndex_"+lightmapIndex+"_"+vertOff, finalMeshScales.ToArray(), finalMeshVerts.ToArray(), finalMeshNormals.ToArray(), finalMeshTangents.ToArray(), finalMeshUVs.ToArray(), finalMeshUV2s.ToArray(), finalMeshColors.ToArray(), meshStrips.ToArray(), materials.ToArray(), lightmapIndex);
				materials.Clear ();
				meshStrips.Clear ();
				foreach (Material mat in mf.GetComponent<Renderer>().sharedMaterials)
				{
					if (!materials.Contains(mat))
					{
						materials.Add (mat);
						meshStrips.Add(new MeshStrip());
					}
				}
				finalMeshScales.Clear ();
				finalMeshVerts.Clear ();
				finalMeshNormals.Clear ();
				finalMeshTangents.Clear ();
				finalMeshUVs.Clear ();
				finalMeshUV2s.Clear ();
				finalMeshColors.Clear ();
				foreach (MeshStrip ms in meshStrips)
					ms.strip.Clear();
				vertOff = 0;
			}
			
			Vector3[] newVs = new Vector3[mf.sharedMesh.vertices.Length];
			Vector3[] newScales = new Vector3[mf.sharedMesh.vertices.Length];
			
			Color[] newColors = new Color[mf.sharedMesh.vertices.Length];
			
			Debug.Log ("COL COUNT = "+mf.sharedMesh.colors.Length + " Vert Count = "+mf.sharedMesh.vertices.Length);
			
			for (int i = 0; i < mf.sharedMesh.vertices.Length; i++)
			{
				// Goes from source-local to world to this object's local space, which matches the
				// identity local transform that MakeMeshChild gives the child.
				newVs[i] = transform.InverseTransformPoint(mf.transform.TransformPoint(mf.sharedMesh.vertices[i]));
				// Every vertex records its source object's localScale so calculateMeshTangents can
				// scale tangents per vertex.
				newScales[i] = mf.transform.localScale;

				// Black is used when the source has no vertex colours, so the colour list keeps
				// one entry per vertex.
				if (mf.sharedMesh.colors.Length == 0)
				{
					newColors[i] = Color.black;
				}
				else
				{
					newColors[i] = mf.sharedMesh.colors[i];
				}
			}
			
			
			
			finalMeshScales.AddRange(newScales);
			finalMeshVerts.AddRange(newVs);
			
			finalMeshColors.AddRange(newColors);
			
			finalMeshUVs.AddRange(mf.sharedMesh.uv);
			
			Vector3[] newNs =  new Vector3[mf.sharedMesh.normals.Length];
			
			for (int i = 0; i < mf.sharedMesh.normals.Length; i++)
			{
				// Directions are rotated only, without translation, through world space into this
				// object's space.
				Vector3 norm = mf.transform.TransformDirection(mf.sharedMesh.normals[i]);
				Vector3 newNorm = transform.InverseTransformDirection(norm);
				
				newNs[i] = newNorm;
			}
			
			finalMeshNormals.AddRange(newNs);
			
				// Only lightmapped passes (0 to 254) contribute second UVs; for -1 the UV2 list
				// stays shorter than the vertex list and MakeMeshChild leaves uv2 unset.
				if (lightmapIndex >= 0 && lightmapIndex < 255)
				{
					Vector2[] uvs = mf.sharedMesh.uv2;
					
					Vector4 scaleOffset = mf.GetComponent<MeshRenderer>().lightmapScaleOffset;
					
					Vector2 _scaleV = new Vector2(scaleOffset.x, scaleOffset.y);
					Vector2 _offsetV = new Vector2(scaleOffset.z, scaleOffset.w);
					
					for (int i = 0; i < uvs.Length; i++)
					{
						// Bakes the renderer's lightmap scale-offset into the UVs: with
						// scale-offset (0.5, 0.5, 0.25, 0), UV (1, 1) becomes (0.75, 0.5). The
						// combined child then uses scale-offset (1,1,0,0).
						uvs[i] = _offsetV + new Vector2(_scaleV.x*uvs[i].x, _scaleV.y*uvs[i].y);
					}
					
					finalMeshUV2s.AddRange(uvs);
				}
			
			// The loop stops at whichever is smaller, the submesh count or the number of gathered
			// materials.
			for (int submesh = 0; submesh < mf.sharedMesh.subMeshCount && submesh < materials.Count; submesh++)
			{
				int[] tris = mf.sharedMesh.GetTriangles(submesh);
				
				// An odd number of negative scale axes mirrors the mesh, which reverses which side
				// the triangles face once positions are baked, so their winding is flipped back.
				if (MeshIsFlipped(mf))
				{
					tris = ReverseTriangleWinding(tris);
				}
				
    
				for (int i = 0; i < tris.Length; i++)
				{
					// Shifts indices past the vertices of earlier meshes; with vertOff 100,
					// triangle (0,1,2) becomes (100,101,102).
					tris[i] = tris[i]+vertOff;
				}
				
				// Submeshes that share a material, even from different sources, land in the same
				// strip and so in one submesh.
				int index = materials.IndexOf(mf.GetComponent<Renderer>().sharedMaterials[submesh]);
				
				meshStrips[index].strip.AddRange(tris);
			}
		}
		
		// Writes out whatever remains after the last split.
		MakeMeshChild("MeshLightmapIndex_"+lightmapIndex+"_"+finalMeshVerts.Count, finalMeshScales.ToArray() ,finalMeshVerts.ToArray(), finalMeshNormals.ToArray(), finalMeshTangents.ToArray(), finalMeshUVs.ToArray(), finalMeshUV2s.ToArray(), finalMeshColors.ToArray(), meshStrips.ToArray(), materials.ToArray(), lightmapIndex);
		
		// The sources are only recorded here; Batch destroys them after every lightmap pass.
		foreach (var mf in mfs)
		{	
			if (!renderersToRemove.Contains(mf))
			{
				renderersToRemove.Add(mf);
			}
		}
	}

	/// <summary>
	/// Creates a child at identity local transform holding the combined mesh, with one submesh per
	/// material taken from the parallel subMeshes and materials arrays.
	/// </summary>
	void MakeMeshChild(string name, Vector3[] scale, Vector3[] verts, Vector3[] norms, Vector4[] tangents, Vector2[] uv0s, Vector2[] uv1s, Color[] cols,
			                   MeshStrip[] subMeshes, Material[] materials, int lightmapIndex)
	{
		Mesh newMesh = new Mesh();
		newMesh.name = name;
		
		newMesh.vertices = verts;
		newMesh.normals = norms;
		newMesh.uv = uv0s;
		// UV2 is assigned only when it has one entry per vertex, since Unity rejects attribute
		// arrays whose length differs from the vertex count.
		if (uv1s.Length == verts.Length)
		{
			newMesh.uv2 = uv1s;
		}

		Debug.LogError("Vert count = "+verts.Length);
		Debug.LogError("Color count = "+cols.Length);
		
		newMesh.colors = cols;

		newMesh.subMeshCount = materials.Length;

		Debug.Log ("submesh count = " + newMesh.subMeshCount);
		
		for (int i = 0; i < newMesh.subMeshCount; i++)
		{
			newMesh.SetTriangles(subMeshes[i].strip.ToArray(), i);
		}
		
		GameObject child = new GameObject(name);
		Transform ct = child.transform;
			
		ct.parent = transform;
		ct.localPosition = Vector3.zero;
		ct.localScale = Vector3.one;
		ct.localRotation = Quaternion.identity;
		
		MeshFilter mf = child.AddComponent<MeshFilter>();
		mf.mesh = newMesh;
		calculateMeshTangents (mf.mesh, scale);
			
		Debug.Log ("mesh readable = " + mf.mesh.isReadable);
		
		MeshRenderer mr = child.AddComponent<MeshRenderer>();
		mr.sharedMaterials = materials;
		mr.lightmapIndex = lightmapIndex;
		mr.shadowCastingMode = ShadowCastingMode.Off;
		mr.receiveShadows = false;

		Debug.Log ("mesh readable2 = " + mf.sharedMesh.isReadable);

		LightmapSerializer lightmapSerializer = child.GetComponent<LightmapSerializer>();
		
		// A LightmapSerializer is added only to lightmapped children; it reapplies the index with
		// identity scale-offset (1,1,0,0) because the offsets are already baked into UV2.
		if (lightmapSerializer == null && lightmapIndex != -1)
			lightmapSerializer = child.AddComponent<LightmapSerializer>();
		
		if (lightmapSerializer != null)
		{
			lightmapSerializer.lightmapIndex = lightmapIndex;
			lightmapSerializer.lightmapOffset = new Vector4(1,1,0,0);
		}
		
		child.layer = this.gameObject.layer;
	}
	
	/// <summary>
	/// Triangle index list for one material; becomes one submesh.
	/// </summary>
	class MeshStrip
	{
		public List<int> strip = new List<int>();
	}
	
	/// <summary>
	/// Swaps the second and third index of every triple, so (0,1,2) becomes (0,2,1); the length is
	/// expected to be a multiple of three.
	/// </summary>
	int[] ReverseTriangleWinding(int[] triangleStrip)
	{
		int[] reversedTriangleStrip = new int[triangleStrip.Length];
		for (int i=0; i<triangleStrip.Length; i+=3)
		{
			reversedTriangleStrip[i+0] = triangleStrip[i+0];
			reversedTriangleStrip[i+1] = triangleStrip[i+2];
			reversedTriangleStrip[i+2] = triangleStrip[i+1];
		}
		return reversedTriangleStrip;
	}
	
	bool MeshIsFlipped(MeshFilter m)
	{
		Vector3 s = m.transform.lossyScale;
		// A negative product means an odd number of mirrored axes: (-1,1,1) flips, while (-1,-1,1)
		// does not, as two mirrors amount to a rotation.
		bool flipped = s.x*s.y*s.z < 0;
		
		return flipped;
	}


	/// <summary>
	/// Keeps the filters whose Renderer is enabled and whose lightmapIndex equals the given value,
	/// in their original order.
	/// </summary>
	MeshFilter[] RemoveDisabledRenderersAndNoneLightmap(MeshFilter[] mfs, int removeMeshesWithLightmapIndexesThatDontMatchThisValue)
	{
		
		List<MeshFilter> finalRends = new List<MeshFilter>();
		
		finalRends.AddRange (mfs);

		// Reads come from an unchanged copy, so removals from finalRends never shift the index i.
		var mff = new List<MeshFilter>();
		mff.AddRange(mfs);

		for (int i = 0; i < mfs.Length; i++)
		{
			if (!mff[i].GetComponent<Renderer>().enabled || mff[i].GetComponent<Renderer>().lightmapIndex != removeMeshesWithLightmapIndexesThatDontMatchThisValue)
			{
				finalRends.Remove(mff[i]);
			}
		}

		return	finalRends.ToArray();		
	}
	
	List<Material> UniqueMaterialsForRenderers(MeshRenderer[] meshRenderers)
	{
		List<Material> mats = new List<Material>();
		
		foreach (MeshRenderer mr in meshRenderers)
		{			
			Material[] sharedMats = mr.sharedMaterials;
			
			foreach (Material m in sharedMats)
			{
				// The bool test on m skips null or destroyed materials; the result keeps the order
				// of first appearance.
				if (m && !mats.Contains(m))
				{
					mats.Add(m);
				}
			}
		}

		return	mats;		
	}
	
	
	/// <summary>
	/// Distinct lightmap indices of every MeshRenderer on this object and its descendants, in
	/// first-seen order; -1 marks a renderer without a lightmap.
	/// </summary>
	int[] GetLightmapIndicies()
	{
		
		MeshRenderer[] mrs = gameObject.GetComponentsInChildren<MeshRenderer>();
			
		List<int> indicies = new List<int>();
		
		foreach (MeshRenderer m in mrs)
		{
			if (!indicies.Contains(m.lightmapIndex))
			{
				indicies.Add(m.lightmapIndex);
			}
		}
		
		return	indicies.ToArray();
	}
	
	
	
	
		
	/// <summary>
	/// Goes depth-first over the whole hierarchy below g. It gives each object whose name contains
	/// MergeGroup a MeshBatcher2 if it lacks one, batches it, then recurses into it as well.
	/// </summary>
	public static void FindAndMerge(GameObject g)
	{
		for (int i = 0; i < g.transform.childCount; i++)
		{
			var m = g.transform.GetChild (i).gameObject;

			if (m.name.Contains("MergeGroup"))
			{
				MeshBatcher2 mb = m.GetComponent<MeshBatcher2>();

				if (mb == null)
					mb = m.AddComponent<MeshBatcher2>();

				mb.Batch();
			}

			FindAndMerge (m);
		}
	}

	public void Batch()
	{
		// Clearing first keeps entries from an earlier Batch call from being destroyed again.
		renderersToRemove.Clear ();
		
		Debug.Log ("BATCHING: "+gameObject.name);

		int[] index = GetLightmapIndicies ();
		
		foreach (int idx in index)
		{
			// Indices outside -1 to 255 are skipped.
			if (idx >= -1 && idx <= 255)
				BatchLightmapIndex (idx);
		}
		
		for (int i = 0; i < renderersToRemove.Count; i++)
		{
			// The null checks use Unity's overloaded equality, so entries already destroyed, for
			// example together with a destroyed parent, are passed over.
			if (renderersToRemove[i] != null && renderersToRemove[i].gameObject != null)
				DestroyImmediate(renderersToRemove [i].gameObject);
		}
	}


}
