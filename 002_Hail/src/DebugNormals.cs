/*
 * Draws each vertex normal of the object's shared mesh as a 1-unit world-space ray in col on every
 * OnGUI call, in edit mode too, so the normals show as lines in the Scene view.
 */
using UnityEngine;
using BELNEZA;
using Debug = UnityEngine.Debug;

[ExecuteInEditMode] 
public class DebugNormals : MonoBehaviour {
	public Color col = Color.red;
	
	void Start() {
	}
	
	void OnGUI() {
		if (gameObject.GetComponent<MeshRenderer> () != null)
		{
			Mesh mesh = gameObject.GetComponent<MeshFilter>().sharedMesh;
			
			for (int i = 0; i < mesh.vertices.Length; i++) {
				Vector3 normal = transform.TransformDirection(mesh.normals[i]);
				Vector3 position = transform.TransformPoint(mesh.vertices[i]);
				
				Debug.DrawRay(position, normal * 1.0f, col);
			}
		}
	}
}
