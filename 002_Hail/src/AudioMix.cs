using UnityEngine;

/// <summary>
/// The mix of the game's audio: its categories in AudioManager.AudioType order.
/// </summary>
public class AudioMix : MonoBehaviour
{
	public AudioCategory[] AudioCategories;
}
