using UnityEngine;

/// <summary>
/// Wall-clock seconds since the start, running on while the app is paused: the engine's real time.
/// </summary>
public class TimeHelper : MonoBehaviour
{
	public static double realtimeSinceStartup
	{
		get { return Time.realtimeSinceStartup; }
	}
}
