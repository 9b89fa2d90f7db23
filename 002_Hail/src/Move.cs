using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A timed effect played on targets. Its time runs from Play, by the frame when useStandardUpdate is
/// set, else by the caller's UpdateState; it ends after Length seconds and destroys itself.
/// </summary>
public partial class Move : MonoBehaviour
{
	public float Length;
	public bool useStandardUpdate;
	public float CurrentTime;
	public Action<GameObject> FXPropCreatedCallback;
	public Func<string, string> FXECStart;

	public List<FXHitData> Targets { get; private set; }
	public FXHailCustomInfo CustomInfo { get; private set; }
	public bool Playing { get; private set; }

	public void SetTargets(List<FXHitData> targets)
	{
		Targets = targets;
	}

	public void SetCustomInfo(FXHailCustomInfo info)
	{
		CustomInfo = info;
	}

	public void Play()
	{
		Playing = true;
	}

	public void Stop()
	{
		Playing = false;
	}

	public void UpdateState(float dt)
	{
		if (!Playing)
			return;
		CurrentTime += dt;
		if (CurrentTime >= Length)
		{
			Stop();
			CleanUp();
			Destroy(gameObject);
		}
	}

	void Update()
	{
		if (useStandardUpdate)
			UpdateState(Time.deltaTime);
	}

	public void CleanUp()
	{
		Targets = null;
		CustomInfo = null;
	}
}
