using UnityEngine;

/// <summary>
/// A sound to play: its clips, its category in the mix, its loudness in dB and whether it loops.
/// </summary>
public class AudioEvent : MonoBehaviour
{
	public AudioCategory m_AudioCategory;
	public AudioClip[] m_AudioClips;
	public float m_VolumeDB;
	public bool m_Loop;
	public int m_PoolLimit = -1;
	public bool destroyClipsOnDelete;

	/// <summary>The linear volume it plays at: its dB level times its category's volume in the mix.</summary>
	public float Volume { get; private set; } = 1f;

	void Awake()
	{
		RefreshAudioVolume();
	}

	public void RefreshAudioVolume()
	{
		AudioCategory mixed = m_AudioCategory;
		if (mixed != null && AudioMix.Current != null && mixed.index < AudioMix.Current.AudioCategories.Length) {
			mixed = AudioMix.Current.AudioCategories[mixed.index];
		}
		float category = mixed != null ? mixed.Volume : 1f;
		Volume = Mathf.Pow(10f, m_VolumeDB / 20f) * category;
	}

	void OnDestroy()
	{
		if (destroyClipsOnDelete && m_AudioClips != null) {
			for (int i = 0; i < m_AudioClips.Length; i++) {
				if (m_AudioClips[i] != null) {
					Destroy(m_AudioClips[i]);
				}
			}
		}
	}
}
