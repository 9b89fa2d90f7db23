using UnityEngine;

/// <summary>
/// Holds the render profile in force: how much detail cameras and scenes get. ActiveProfile is
/// null while no profile has been chosen.
/// </summary>
public partial class RenderProfileManager : MonoBehaviour
{
	public static RenderProfileManager Instance { get; private set; }

	public RenderProfile ActiveProfile { get; private set; }

	/// <summary>True when the active profile is the fastest one (a slow device).</summary>
	public bool lowPerformance
	{
		get { return ActiveProfile != null && ActiveProfile.system_quality == RenderProfile.FASTEST; }
	}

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
	public const string FASTEST = "Fastest";

	public string _id;
	public string enviro_detail;
	public string system_quality;

	/// <summary>Cameras draw nothing here, so no camera setting follows the profile.</summary>
	public void SetupEveryCamera()
	{
	}

	/// <summary>Scenes draw nothing here, so no scene setting follows the profile.</summary>
	public void SetupScene()
	{
	}
}
