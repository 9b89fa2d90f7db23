/*
 * Stores a lightmap index and scale-offset and, at Start, writes them onto the MeshRenderer on the
 * same object, in edit mode as well; Refresh does nothing if there is no renderer.
 */
using UnityEngine;

[ExecuteInEditMode]
public class LightmapSerializer : MonoBehaviour {
	[SerializeField]
	public int lightmapIndex;
	[SerializeField]
	public Vector4 lightmapOffset = Vector4.zero;


	public void Start()
	{
		Refresh();
	}
	
	public void Refresh()
	{
		MeshRenderer mr = GetComponent<MeshRenderer>();

		if (mr != null)
		{
			mr.lightmapIndex = lightmapIndex;
			mr.lightmapScaleOffset = lightmapOffset;
		}
	}
}
