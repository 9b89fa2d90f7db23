using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Wall-clock seconds since the start, running on while the app is paused.
/// </summary>
public class TimeHelper : MonoBehaviour
{
	private static readonly Stopwatch _clock = Stopwatch.StartNew();

	public static double realtimeSinceStartup
	{
		get { return _clock.Elapsed.TotalSeconds; }
	}
}
