using UnityEngine;

/// <summary>
/// The music or ambience player: it plays one event at a time, changed and stopped by messages
/// (through Messenger).
/// </summary>
[RequireComponent(typeof(AudioEmitter))]
public class AudioJukebox : MonoBehaviour
{
	public AudioEvent m_CurrentAudioEvent;

	void SetAudioJukeboxAudioEvent(AudioEvent audioEvent)
	{
		m_CurrentAudioEvent = audioEvent;
		GetComponent<AudioEmitter>().Play(audioEvent);
	}

	void StopCurrentJukeboxAudio()
	{
		GetComponent<AudioEmitter>().Stop();
	}
}
