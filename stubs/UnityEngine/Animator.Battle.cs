// Stand-in for the Unity engine's Animator controller pieces that the battle's animators use: the
// controller's clips and overrides and its state behaviours; parameters are kept, by name or hash.
using System.Collections.Generic;

namespace UnityEngine
{
	public partial class Animator
	{
		public RuntimeAnimatorController runtimeAnimatorController;

		public static int StringToHash(string name)
		{
			int h = 0;
			foreach (char c in name) h = unchecked(h * 31 + c);
			return h;
		}

		public void SetBool(int id, bool value) { _parameters["#" + id] = value; }
		public void SetTrigger(int id) { _parameters["#" + id] = true; }
		public void ResetTrigger(string name) { _parameters.Remove(name); }
		public void SetInteger(int id, int value) { _parameters["#" + id] = value; }
		public void SetInteger(string name, int value) { _parameters[name] = value; }
		public void SetFloat(string name, float value) { _parameters[name] = value; }

		public T[] GetBehaviours<T>() where T : StateMachineBehaviour
		{
			List<T> found = new List<T>();
			if (runtimeAnimatorController != null)
				foreach (StateMachineBehaviour b in runtimeAnimatorController.behaviours)
					if (b is T t) found.Add(t);
			return found.ToArray();
		}
	}

	public class RuntimeAnimatorController : Object
	{
		public AnimationClip[] animationClips = new AnimationClip[0];
		public List<StateMachineBehaviour> behaviours = new List<StateMachineBehaviour>();
	}

	public class AnimationClipPair
	{
		public AnimationClip originalClip;
		public AnimationClip overrideClip;
	}

	public class AnimatorOverrideController : RuntimeAnimatorController
	{
		public AnimationClipPair[] clips = new AnimationClipPair[0];
	}

	/// <summary>Told when its animator enters, leaves or stays in the state it sits on.</summary>
	public class StateMachineBehaviour : Object
	{
		public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
		public virtual void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
	}
}
