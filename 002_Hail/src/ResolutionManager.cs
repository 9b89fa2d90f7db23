using UnityEngine;

/// <summary>
/// Lowers the screen resolution to the render profile's when it is safe to (on the title screen
/// and after), and not while a scene is being built.
/// </summary>
public partial class ResolutionManager : MonoBehaviour
{
	public static ResolutionManager Instance { get; private set; }

	public bool SafeToChangeResolution = false;

	void Awake()
	{
		Instance = this;
	}
}
