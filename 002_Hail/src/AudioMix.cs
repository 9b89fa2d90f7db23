using UnityEngine;

/// <summary>
/// The mix of the game's audio: its categories in AudioManager.AudioType order. The mix in play
/// holds the categories whose volumes the events take, by their category's index.
/// </summary>
public class AudioMix : MonoBehaviour
{
	public AudioCategory[] AudioCategories;

	public static AudioMix Current { get; private set; }

	void Awake()
	{
		Current = this;
	}
}
