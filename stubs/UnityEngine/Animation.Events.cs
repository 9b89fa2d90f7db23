// Stand-in for the Unity engine's animation events: a clip's event names a function, a time and the
// string it hands on; in the frame a playing clip's time passes it, the function is called on the
// Animation's object as SendMessage calls it (once a play; not by Sample).
namespace UnityEngine
{
	public sealed class AnimationEvent
	{
		public string functionName;
		public string stringParameter;
		public float time;
	}

	public partial class AnimationClip
	{
		public AnimationEvent[] events { get; set; } = new AnimationEvent[0];
	}

	public sealed partial class AnimationState
	{
		/// <summary>The clip time up to which this play has called its events.</summary>
		internal float eventsDone = float.NegativeInfinity;
	}

	public partial class Animation
	{
		/// <summary>Before the coroutines of the frame, so a wait for the clip's end sees its last events done.</summary>
		private void Update()
		{
			foreach (AnimationState state in States.ToArray())
			{
				if (!state.playing || state.clip.events.Length == 0) continue;
				float from = state.eventsDone;
				float to = state.Running ? state.time : state.length;
				if (to <= from) continue;
				state.eventsDone = to;
				foreach (AnimationEvent e in state.clip.events)
				{
					if (e.time > from && e.time <= to) gameObject.SendMessage(e.functionName, e.stringParameter);
				}
			}
		}
	}
}
