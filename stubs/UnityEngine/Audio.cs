// Stand-in for Unity's AudioSource: nothing is heard; each clip it starts is logged as "[Audio] <clip>".
namespace UnityEngine
{
	public class AudioSource : Behaviour
	{
		public AudioClip clip;
		public float volume = 1f;
		public bool loop;

		public void Play()
		{
			if (clip != null) Debug.Log("[Audio] " + clip.name);
		}

		public void Stop()
		{
		}
	}
}
