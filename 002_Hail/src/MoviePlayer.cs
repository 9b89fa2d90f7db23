using System;
using UnityEngine;

/// <summary>
/// Plays the full-screen movies. There is no video here, so a movie ends at once and the callback
/// runs with skipped false.
/// </summary>
public partial class MoviePlayer : MonoBehaviour
{
	public static MoviePlayer Instance { get; private set; }

	void Awake()
	{
		Instance = this;
	}

	public void PlayMovie(string movie, Action<bool> onFinished)
	{
		Debug.Log("[MoviePlayer] " + movie);
		if (onFinished != null) {
			onFinished(false);
		}
	}
}
