using UnityEngine;

/// <summary>
/// Plays an AudioEvent's first clip through an AudioSource at the event's volume (none at zero
/// volume): a one-shot event has finished by the next frame; a looping one plays until stopped.
/// </summary>
public class AudioEmitter : MonoBehaviour
{
	public enum PlayMode
	{
		Normal,
		Breadcrumb,
	}

	public PlayMode m_PlayMode;
	public AudioEvent m_AudioEvent;
	public bool usePooling;
	public bool usePan;
	public GameObject panObject;

	bool _playing;
	int _startFrame;

	public void Play(AudioEvent audioEvent)
	{
		m_AudioEvent = audioEvent;
		Play();
	}

	public void Play()
	{
		if (m_AudioEvent == null) {
			return;
		}
		m_AudioEvent.RefreshAudioVolume();
		if (m_AudioEvent.Volume > 0f && m_AudioEvent.m_AudioClips != null && m_AudioEvent.m_AudioClips.Length > 0) {
			AudioSource source = GetComponent<AudioSource>();
			if (source == null) {
				source = gameObject.AddComponent<AudioSource>();
			}
			source.clip = m_AudioEvent.m_AudioClips[0];
			source.volume = m_AudioEvent.Volume;
			source.loop = m_AudioEvent.m_Loop;
			source.Play();
		}
		_playing = true;
		_startFrame = Time.frameCount;
	}

	public void Stop()
	{
		AudioSource source = GetComponent<AudioSource>();
		if (source != null) {
			source.Stop();
		}
		_playing = false;
	}

	public bool GetIsPlaying()
	{
		if (_playing && m_AudioEvent != null && !m_AudioEvent.m_Loop && Time.frameCount > _startFrame) {
			_playing = false;
		}
		return _playing;
	}
}
