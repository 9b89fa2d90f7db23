using System.Collections;
using UnityEngine;

/// <summary>
/// Plays an ambience sound now and then, on average every frequency seconds, through the emitter
/// on its object.
/// </summary>
[RequireComponent(typeof(AudioEmitter))]
public class AudioRandomizer : MonoBehaviour
{
	AudioEvent _event;
	float _frequency;

	public void Setup(GameObject eventObject, float frequency)
	{
		_event = eventObject.GetComponent<AudioEvent>();
		_frequency = frequency;
	}

	public void StartTimer()
	{
		StopAllCoroutines();
		StartCoroutine(Timer());
	}

	IEnumerator Timer()
	{
		while (_event != null && _frequency > 0f) {
			yield return new WaitForSeconds(Random.Range(0.5f, 1.5f) * _frequency);
			GetComponent<AudioEmitter>().Play(_event);
		}
	}
}
