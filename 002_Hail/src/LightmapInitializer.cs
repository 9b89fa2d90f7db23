using UnityEngine;

/// <summary>
/// Start and Update have empty bodies, so attaching this component has no effect.
/// </summary>
public class LightmapInitializer : MonoBehaviour {

	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
		
	}
}
