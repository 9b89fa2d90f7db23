/*
 * Keeps timed debug shapes and draws them as gizmos. The static DrawSphere queues a wire sphere on
 * the last-awoken instance, Update ages every shape and drops the expired ones, and OnDrawGizmos
 * draws those still held.
 */
using UnityEngine;
using System.Collections.Generic;

public class HailDebugManager : MonoBehaviour
{
	/// <summary>
	/// Next dictionary key; it only grows, so keys are never reused.
	/// </summary>
	int									_debugAdds = 0;
	Dictionary<int, DebugBase>			_debugs = new Dictionary<int, DebugBase>();

	//static
	public static HailDebugManager		Instance { get; private set; }

	public void Awake()
	{
		Instance = this;
	}

	public class DebugBase
	{
		public bool						Expired;

		float							_startTime;
		float							_lifetime;
		float							_timer;
		public DebugBase(float lifetime)
		{
			_startTime = Time.time;
			_lifetime = lifetime;
		}

		public void Update()
		{
			// Expiry is checked before the timer advances, so a shape lasts one frame past its
			// lifetime, and a lifetime of 0 expires on the first Update.
			if (_timer >= _lifetime)
			{
				Expired = true;
				return;
			}
			_timer += Time.deltaTime;
		}

		public virtual void OnDrawGizmos()
		{

		}
	}

	public class Sphere : DebugBase
    {
		public Vector3			Position;
		public float			Radius;
		public Color			WireColor;

		public Sphere(float r, Vector3 p, Color c, float lifetime) : base(lifetime)
        {
			WireColor = c;
			Radius = r;
			Position = p;
        }

		public override void OnDrawGizmos()
		{
			if (Expired)
				return;
			Gizmos.color = WireColor;
			Gizmos.DrawWireSphere(Position, Radius);
			Gizmos.color = Color.white;
		}
	}
	
	public void Update()
    {
		// Expired keys are gathered first because removing entries while enumerating the keys
		// would throw.
		List<int> expired = new List<int>();
		foreach (int k in _debugs.Keys)
        {
			_debugs[k].Update();
			if (_debugs[k].Expired)
				expired.Add(k);
        }

		for (int i=0; i < expired.Count; i++)
        {
			_debugs.Remove(expired[i]);
        }
    }

	public void OnDrawGizmos()
    {
		foreach (int k in _debugs.Keys)
		{
			_debugs[k].OnDrawGizmos();
		}
	}

	protected void AddDebug(DebugBase b)
    {
		_debugs.Add(_debugAdds, b);
		_debugAdds++;
    }

	//static
	public static void DrawSphere(Vector3 position, float radius, Color c, float duration)
    {
		// Without a live instance the request is dropped.
		if (Instance == null)
			return;
		Sphere sphere = new Sphere(radius, position, c, duration);
		Instance.AddDebug(sphere);
	}
}
