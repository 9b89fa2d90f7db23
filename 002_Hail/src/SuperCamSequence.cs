using UnityEngine;

/// <summary>
/// A camera sequence of the SuperCam: a named shot that plays for its length; an idle sequence loops.
/// </summary>
public partial class SuperCamSequence : MonoBehaviour
{
	public string ID;
	public float Length;
	public bool IsIdle;
}
