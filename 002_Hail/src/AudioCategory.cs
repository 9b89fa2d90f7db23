using System;
using UnityEngine;

/// <summary>
/// One channel of the audio mix (UI, music, sfx...): the player's volume times a duck level that
/// moves to its target over a given time.
/// </summary>
[Serializable]
public class AudioCategory
{
	public string name;
	public int index;
	public float volumeScalar = 1f;

	float _duck = 1f;
	float _duckFrom = 1f;
	float _duckTo = 1f;
	float _duckTime;
	float _duckElapsed;

	public float Volume
	{
		get { return volumeScalar * _duck; }
	}

	public void SetVolumeScalar(float volume)
	{
		volumeScalar = Mathf.Clamp01(volume);
	}

	public void SetDuckMultiplier(float multiplier, float time)
	{
		_duckFrom = _duck;
		_duckTo = multiplier;
		_duckTime = time;
		_duckElapsed = 0f;
		if (time <= 0f) {
			_duck = multiplier;
		}
	}

	/// <summary>Moves the duck level toward its target; called every frame by AudioManager.</summary>
	public void ProcessDuckList()
	{
		if (_duck == _duckTo || _duckTime <= 0f) {
			return;
		}
		_duckElapsed += Time.unscaledDeltaTime;
		_duck = Mathf.Lerp(_duckFrom, _duckTo, _duckElapsed / _duckTime);
	}
}
