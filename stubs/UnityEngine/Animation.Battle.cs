// Stand-in for the Unity engine's Animation.PlayQueued: the clip starts when the running ones end.
namespace UnityEngine
{
	public partial class Animation
	{
		public AnimationState PlayQueued(string animation)
		{
			AnimationState state = this[animation];
			if (state == null) return null;
			float wait = 0f;
			foreach (AnimationState s in States)
				if (s != state && s.Running) wait = Mathf.Max(wait, s.length - s.time);
			state.Start();
			state.time = -wait;
			return state;
		}
	}
}
