using UnityEngine;

/// <summary>
/// Plays an AudioEvent. There is no sound output here: a one-shot event has finished by the next
/// frame; a looping one plays until stopped.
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
		_playing = true;
		_startFrame = Time.frameCount;
	}

	public void Stop()
	{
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
