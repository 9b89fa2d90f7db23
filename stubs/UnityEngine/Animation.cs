// Stand-in for the Unity engine's animation: the legacy Animation plays its clips for their length in
// game time and moves nothing (with no clip it finishes at once); the Animator keeps its parameters
// and, having no state machine here, stays in no named state; AnimationCurve evaluates its keys.
using System;
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
	/// <summary>
	/// Legacy Animation states only track a time, worked out from Time.time and their speed, and
	/// move no object, while Animator and AnimatorStateInfo hold parameters but no states, so
	/// nothing in this stub poses a model.
	/// </summary>
	public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

	public partial class AnimationClip : Object
	{
		/// <summary>
		/// Settable in this stub; in Unity a clip's length is read-only and comes from its keys.
		/// </summary>
		public float length { get; set; }
		public WrapMode wrapMode;
	}

	public sealed partial class AnimationState
	{
		private float _startTime;
		private float _time;
		internal bool playing;

		internal AnimationState(AnimationClip clip, string name)
		{
			this.clip = clip;
			this.name = name;
		}

		public AnimationClip clip { get; }
		public string name { get; }
		public bool enabled { get; set; }
		public float weight { get; set; }
		public float speed { get; set; } = 1f;
		public WrapMode wrapMode { get; set; }

		public float length
		{
			get { return clip.length; }
		}

		public float time
		{
			get { return playing ? (Time.time - _startTime) * speed : _time; }
			set { _time = value; _startTime = Time.time - (speed == 0f ? 0f : value / speed); }
		}

		public float normalizedTime
		{
			get { return length > 0f ? time / length : 1f; }
			set { time = value * length; }
		}

		/// <summary>A clip that loops or holds its end plays until stopped; others until their length.</summary>
		internal bool Running
		{
			get
			{
				WrapMode mode = wrapMode != WrapMode.Default ? wrapMode : clip.wrapMode;
				return playing && (mode == WrapMode.Loop || mode == WrapMode.PingPong || mode == WrapMode.ClampForever || time < length);
			}
		}

		internal void Start()
		{
			playing = true;
			enabled = true;
			time = 0f;
			eventsDone = float.NegativeInfinity;
		}
	}

	public partial class Animation : Behaviour, IEnumerable
	{
		[SerializeField] private AnimationClip m_Animation;
		[SerializeField] private AnimationClip[] clips = new AnimationClip[0];
		[SerializeField] private WrapMode m_WrapMode;
		[NonSerialized] private List<AnimationState> _states;

		public AnimationClip clip
		{
			get { return m_Animation; }
			set { m_Animation = value; }
		}

		public WrapMode wrapMode
		{
			get { return m_WrapMode; }
			set
			{
				m_WrapMode = value;
				foreach (AnimationState s in States) s.wrapMode = value;
			}
		}

		private List<AnimationState> States
		{
			get
			{
				if (_states == null)
				{
					_states = new List<AnimationState>();
					foreach (AnimationClip c in clips)
					{
						if (c != null) _states.Add(new AnimationState(c, c.name) { wrapMode = wrapMode });
					}
					if (m_Animation != null && GetClip(m_Animation.name) == null) _states.Add(new AnimationState(m_Animation, m_Animation.name) { wrapMode = wrapMode });
				}
				return _states;
			}
		}

		public AnimationState this[string name]
		{
			get { return States.Find(s => s.name == name); }
		}

		public AnimationClip GetClip(string name)
		{
			return this[name]?.clip;
		}

		public bool isPlaying
		{
			get { return States.Exists(s => s.Running); }
		}

		public bool IsPlaying(string name)
		{
			AnimationState state = this[name];
			return state != null && state.Running;
		}

		public bool Play()
		{
			return m_Animation != null && Play(m_Animation.name);
		}

		/// <summary>Stops the other clips and plays this one from its start.</summary>
		public bool Play(string animation)
		{
			AnimationState state = this[animation];
			if (state == null) return false;
			Stop();
			state.Start();
			return true;
		}

		public void Stop()
		{
			foreach (AnimationState s in States) s.playing = false;
		}

		/// <summary>
		/// Does nothing in this stub, whereas Unity's Sample applies the current pose of the
		/// enabled states to the object.
		/// </summary>
		public void Sample()
		{
		}

		public IEnumerator GetEnumerator()
		{
			return States.ToArray().GetEnumerator();
		}
	}

	/// <summary>The state of an Animator here: none, of no length.</summary>
	public struct AnimatorStateInfo
	{
		public float length
		{
			// Always 0 in this stub, where Unity gives the current state's length in seconds.
			get { return 0f; }
		}

		public bool IsName(string name)
		{
			// Always false in this stub; Unity compares the name with the animator's current
			// state.
			return false;
		}
	}

	public partial class Animator : Behaviour
	{
		[NonSerialized] private readonly Dictionary<string, object> _parameters = new Dictionary<string, object>();
		public float speed = 1f;

		public void SetBool(string name, bool value) { _parameters[name] = value; }
		public void SetTrigger(string name) { _parameters[name] = true; }

		public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
		{
			return new AnimatorStateInfo();
		}
	}

	public struct Keyframe
	{
		public float time;
		public float value;
		public float inTangent;
		public float outTangent;

		public Keyframe(float time, float value)
		{
			this.time = time;
			this.value = value;
			inTangent = 0f;
			outTangent = 0f;
		}
	}

	[Serializable]
	public class AnimationCurve
	{
		public Keyframe[] keys = new Keyframe[0];

		/// <summary>Hermite between the keys around the time; held flat before the first and after the last.</summary>
		public float Evaluate(float time)
		{
			if (keys.Length == 0) return 0f;
			if (time <= keys[0].time) return keys[0].value;
			for (int i = 1; i < keys.Length; i++)
			{
				Keyframe a = keys[i - 1], b = keys[i];
				if (time > b.time) continue;
				float dt = b.time - a.time;
				if (dt <= 0f) return b.value;
				float t = (time - a.time) / dt, t2 = t * t, t3 = t2 * t;
				return (2f * t3 - 3f * t2 + 1f) * a.value + (t3 - 2f * t2 + t) * dt * a.outTangent
					+ (-2f * t3 + 3f * t2) * b.value + (t3 - t2) * dt * b.inTangent;
			}
			return keys[keys.Length - 1].value;
		}
	}
}
