using System;
using System.Collections.Concurrent;
using UnityEngine;

/// <summary>
/// Runs actions queued from any thread on the main thread, in order, once a frame.
/// </summary>
public class MainThreadManager : MonoBehaviour
{
	public static MainThreadManager Instance { get; private set; }

	private readonly ConcurrentQueue<Action> _events = new ConcurrentQueue<Action>();

	private void Awake()
	{
		Instance = this;
	}

	public void QueueEvent(Action action)
	{
		_events.Enqueue(action);
	}

	private void Update()
	{
		Action action;
		while (_events.TryDequeue(out action))
		{
			action();
		}
	}

	private void OnDestroy()
	{
		if (Instance == this)
		{
			Instance = null;
		}
	}
}
