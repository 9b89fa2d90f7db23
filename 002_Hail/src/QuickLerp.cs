using System;
using UnityEngine;

/// <summary>
/// Drops its object from <c>height</c> above the target to the target at <c>speed</c> of the way per
/// frame at 60 frames a second, calls back on landing and removes itself. Several units of one drop
/// fall together from the same height.
/// </summary>
public class QuickLerp : MonoBehaviour
{
	private Vector3 _target;
	private float _speed;
	private Action _onComplete;
	private bool _running;

	public bool MultiSpawn { get; private set; }

	public void Initialize(Vector3 target, float speed, float height, bool multiSpawn, Action onComplete)
	{
		_target = target;
		_speed = speed;
		_onComplete = onComplete;
		MultiSpawn = multiSpawn;
		transform.position = target + new Vector3(0f, height, 0f);
		_running = true;
	}

	void Update()
	{
		if (!_running)
			return;
		float t = Mathf.Clamp01(_speed * Time.deltaTime * 60f);
		Vector3 p = Vector3.Lerp(transform.position, _target, t);
		if ((p - _target).magnitude < 0.01f)
		{
			p = _target;
			_running = false;
		}
		transform.position = p;
		if (!_running)
		{
			if (_onComplete != null)
				_onComplete();
			Destroy(this);
		}
	}
}
