using UnityEngine;

/// <summary>
/// An effect (EC) handed out by FXManager.LoadFX. Once stopped or finished it goes back to the
/// FX pool (or is destroyed when pooling is off), whether it was played or not.
/// </summary>
public class FX : FXBase
{
	public void SetScale(float scale)
	{
		transform.localScale = Vector3.one * scale;
	}

	public override void Stop()
	{
		bool handedOut = currentState != FXState.FINISHED;
		base.Stop();
		if (handedOut)
		{
			FXManager.Instance.Release(this);
		}
	}
}
