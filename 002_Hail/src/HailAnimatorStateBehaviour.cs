/*
 * Forwards animator state callbacks to subscribers as StateEvent objects carrying the animator,
 * state info, layer and callback kind. Code holding this behaviour subscribes with
 * RegisterForEvents and leaves with UnRegisterForEvents. Each enter, exit, update and IK callback
 * then invokes every subscriber with a fresh event.
 */
using UnityEngine;

public class HailAnimatorStateBehaviour : StateMachineBehaviour
{

	public string State;

	public enum StateEventTypes
    {
		ENTER=0,
		EXIT,
		MOVE,
		UPDATE,
		IK
    }

	public class StateEvent
    {
		public Animator					Anim;
		public AnimatorStateInfo		Info;
		public int						Layer;
		public StateEventTypes			EventType;
    }

	public delegate void StateDel(StateEvent e);
	event StateDel			_onEvent;

	public void RegisterForEvents(StateDel d)
	{
		// Removing first keeps a delegate from being subscribed twice when it is registered again.
		_onEvent -= d;	//remove it if it exists
		_onEvent += d;
	}

	public void UnRegisterForEvents(StateDel d)
	{
		_onEvent -= d;
	}

	public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Post(StateEventTypes.ENTER, animator, stateInfo, layerIndex);
	}
	// OnStateExit is called just before animator exits the state machine.
	public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Post(StateEventTypes.EXIT, animator, stateInfo, layerIndex);
	}

	public override void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Post(StateEventTypes.UPDATE, animator, stateInfo, layerIndex);
	}

	public override void OnStateIK(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
	{
		Post(StateEventTypes.IK, animator, stateInfo, layerIndex);
	}

	private void Post(StateEventTypes t, Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
    {
		// With no subscribers, no event object is built.
		if (_onEvent == null)
			return;

		StateEvent sr = new StateEvent();
		sr.Anim = animator;
		sr.EventType = t;
		sr.Info = stateInfo;
		sr.Layer = layerIndex;

		_onEvent(sr);
    }
}
