using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The battle scene's render settings: whether the HUD is up (and its render optimizations paused
/// behind a blurred popup), the deploy grid's mix, and the vertex light mixers whose colour
/// overrides are ramped down or cleared.
/// </summary>
public class RenderGlobals : MonoBehaviour
{
	public enum OverrideChannel
	{
	}

	static RenderGlobals _instance;
	static bool _hudIsUp;
	static bool _hudOptimizationsPaused;

	readonly List<VertexLightMixer> _mixers = new List<VertexLightMixer>();

	public float GridMix;

	public static RenderGlobals Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = new GameObject("RenderGlobals").AddComponent<RenderGlobals>();
			}
			return _instance;
		}
	}

	public static void HudIsUp(bool up)
	{
		_hudIsUp = up;
	}

	public static void PauseHudOptimizations(bool pause)
	{
		_hudOptimizationsPaused = pause;
	}

	public void RampDownAllOverrides(float seconds)
	{
		foreach (VertexLightMixer mixer in _mixers)
		{
			mixer.RampDown(seconds);
		}
	}

	public void ResetAllOverrideMixers()
	{
		foreach (VertexLightMixer mixer in _mixers)
		{
			mixer.ResetRamp();
			mixer.ClearOverrideMixes();
		}
	}
}
