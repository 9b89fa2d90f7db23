/*
 * Plays audioEvent through AudioManager's UI channel each frame for every live particle whose
 * remaining lifetime is at or below threshold.
 */
using UnityEngine;

[System.Serializable]
public class ParticleAudio : MonoBehaviour
{
    public AudioEvent audioEvent;

    ParticleSystem ps;
    ParticleSystem.Particle[] particles;
    bool isAudioPlaying = false;

    /// <summary>
    /// Remaining lifetime, in seconds, at which a particle triggers the sound.
    /// </summary>
    float threshold = 0.033333335f;

    private void Start ()
    {
        ps = GetComponent<ParticleSystem >();
        particles = new ParticleSystem.Particle[ps.main.maxParticles];
    }

    private void Update ()
    {
        if (ps)
        {
            bool isPlaying = ps.isPlaying;

            if (isPlaying)
            {
                int numParticlesAlive = ps.GetParticles(particles);
                for (int i = 0; i < numParticlesAlive; i++)
                {
                    // Each qualifying particle plays its own sound. Several particles ending in
                    // the same frame, or one particle caught in more than one frame below the
                    // threshold, give several plays.
                    if (particles[i].remainingLifetime <= threshold)
                    {
                        AudioManager.Instance.PlayUI(audioEvent, false);
                    }
                }
            }
        }
    }
}
