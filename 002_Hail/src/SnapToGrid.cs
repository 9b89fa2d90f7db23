/*
 * A component whose per-frame Update has an empty body, so it does nothing while attached.
 */
using UnityEngine;

public class SnapToGrid : MonoBehaviour 
{

	public void Update() 
	{
	}
}
