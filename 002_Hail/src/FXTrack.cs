using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A part of an effect's timeline, on the effect's object: from startTime it holds an instance of
/// its prefab under the effect and fires its events as the time passes them.
/// </summary>
public class FXTrack : MonoBehaviour
{
	public GameObject Prefab;
	public float startTime;
	public List<FXEvent> events = new List<FXEvent>();

	public GameObject PrefabInstance { get; protected set; }

	public void ResetTrack()
	{
		for (int i = 0; i < events.Count; i++)
		{
			events[i].started = false;
		}
	}

	public virtual void UpdateTrack(float time)
	{
		if (time < startTime)
		{
			return;
		}
		if (PrefabInstance == null && Prefab != null)
		{
			PrefabInstance = Instantiate(Prefab, transform);
		}
		for (int i = 0; i < events.Count; i++)
		{
			FXEvent e = events[i];
			if (!e.started && time >= startTime + e.time)
			{
				e.started = true;
				e.parentTrack = this;
				e.StartEvent();
			}
		}
	}

	public void ClearPrefab()
	{
		if (PrefabInstance != null)
		{
			Destroy(PrefabInstance);
		}
		PrefabInstance = null;
	}
}

/// <summary>A particle track; with a target set its instance follows the target.</summary>
public class FXParticleTrack : FXTrack
{
	Transform _target;

	public void SetTargetTransform(Transform target)
	{
		_target = target;
	}

	public override void UpdateTrack(float time)
	{
		base.UpdateTrack(time);
		if (_target != null && PrefabInstance != null)
		{
			PrefabInstance.transform.position = _target.position;
		}
	}
}

public class FXFlareTrack : FXTrack
{
}

public class FXTrailEvent : FXTrack
{
}
