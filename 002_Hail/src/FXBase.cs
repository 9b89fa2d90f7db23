using UnityEngine;

/// <summary>
/// The timeline effects (FX) and moves run on: Play starts the tracks on the same object, and
/// their events fire as CurrentTime passes them. It advances every frame when useStandardUpdate
/// is set, otherwise on simulation ticks (FXManager.RegisterTickUpdate). A looping timeline wraps
/// at fxLength; any other finishes there.
/// </summary>
public class FXBase : MonoBehaviour
{
	public enum FXState { STOPPED, PLAYING, FINISHED }

	public float fxLength = 1f;
	public bool loop;
	public bool useStandardUpdate = true;
	[System.NonSerialized] public float CurrentTime;
	[System.NonSerialized] public FXState currentState = FXState.STOPPED;

	public virtual void Play()
	{
		currentState = FXState.PLAYING;
		foreach (FXTrack track in GetComponents<FXTrack>())
		{
			track.ResetTrack();
			track.UpdateTrack(CurrentTime);
		}
	}

	public virtual void Stop()
	{
		currentState = FXState.FINISHED;
		foreach (FXTrack track in GetComponents<FXTrack>())
		{
			track.ClearPrefab();
		}
	}

	public bool HasFinished()
	{
		return currentState != FXState.PLAYING || (!loop && CurrentTime >= fxLength);
	}

	public void UpdateState(float dt)
	{
		if (currentState != FXState.PLAYING)
		{
			return;
		}
		CurrentTime += dt;
		if (CurrentTime >= fxLength)
		{
			if (!loop)
			{
				Stop();
				return;
			}
			CurrentTime = fxLength > 0f ? CurrentTime % fxLength : 0f;
			foreach (FXTrack track in GetComponents<FXTrack>())
			{
				track.ResetTrack();
			}
		}
		foreach (FXTrack track in GetComponents<FXTrack>())
		{
			track.UpdateTrack(CurrentTime);
		}
	}

	protected virtual void Update()
	{
		if (useStandardUpdate)
		{
			UpdateState(Time.deltaTime);
		}
	}
}
