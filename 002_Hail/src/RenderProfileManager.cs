using UnityEngine;

/// <summary>
/// Holds the render profile in force: how much detail cameras and scenes get. ActiveProfile is
/// null while no profile has been chosen.
/// </summary>
public partial class RenderProfileManager : MonoBehaviour
{
	public static RenderProfileManager Instance { get; private set; }

	public RenderProfile ActiveProfile { get; private set; }

	void Awake()
	{
		Instance = this;
	}
}

/// <summary>
/// One level of graphics detail; enviro_detail names the environment's ("High" loads a level's
/// additive scene on top of it).
/// </summary>
public class RenderProfile
{
	public string enviro_detail;
}
