using UnityEngine;
using BELNEZA.Telemetry;

/// <summary>
/// Measures the frame rate over each second and reports a low one to telemetry.
/// </summary>
public partial class PerformanceStats : MonoBehaviour
{
	const float LOW_FRAMERATE = 15f;

	public float FPS { get; private set; }

	int _frames;
	float _elapsed;

	void Update()
	{
		_frames++;
		_elapsed += Time.unscaledDeltaTime;
		if (_elapsed < 1f) {
			return;
		}
		FPS = _frames / _elapsed;
		_frames = 0;
		_elapsed = 0f;
		if (FPS < LOW_FRAMERATE && TelemetryManager.Instance != null) {
			TelemetryManager.Instance.ReportLowFramerate(FPS);
		}
	}
}
