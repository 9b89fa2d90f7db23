using UnityEngine;

/// <summary>Which of an AnimationEventFXTrigger's particle systems a button event plays.</summary>
public enum FXTriggerType
{
	BUTTON_DOWN,
	BUTTON_UP
}

/// <summary>Plays one of its particle systems by index, as an animation event or a button asks.</summary>
public class AnimationEventFXTrigger : MonoBehaviour
{
	public ParticleSystem[] Particles = new ParticleSystem[0];

	public virtual void PlayParticle(int index)
	{
		if (index >= 0 && index < Particles.Length && Particles[index] != null)
		{
			Particles[index].Play();
		}
	}
}
