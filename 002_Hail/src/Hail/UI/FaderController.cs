/*
 * Runs a four-state screen fade on one Animation and batches callbacks for each direction. FadeOut
 * starts its clip only from IDLE, and FadeIn only from FADE_IDLE. If a fade in the same direction
 * is running, or a fade-in is asked for during a fade-out, the callback is queued; in every other
 * state it runs at once. When a clip ends, its coroutine callback runs the queued callbacks in
 * order, clears them and moves to the next rest state.
 */
namespace Hail.UI
{
	using System;
	using System.Collections.Generic;
	using BELNEZA.Keystone;
	using UnityEngine;
	
	using Object = UnityEngine.Object;
	
	/// <summary>
	/// Screen fader. FadeOut plays the "FaderIn" clip and FadeIn plays "FaderOut". Callbacks queued
	/// while a fade runs all fire when its clip ends; a fade-in asked for during a fade-out follows it.
	/// </summary>
	public class FaderController : MonoBehaviour
	{
		private const string FADER_IN = "FaderIn";
		private const string FADER_OUT = "FaderOut";
		
		public enum FaderState { IDLE, FADING_OUT, FADE_IDLE, FADING_IN }
		
		public Animation FadeAnim;
		
		private FaderState _currentState;
		private List<Action> _onFadeOutActions = new List<Action>();
		private List<Action> _onFadeInActions = new List<Action>();
		
		public FaderState CurrentState
		{
			get
			{
				return this._currentState;	
			}
		}
		
		public void FadeOut(Action onFadeOut)
		{
			// Queued before the state check so that, during FADING_OUT, it joins the list the
			// running clip's callback drains.
			this._onFadeOutActions.Add(onFadeOut);
			
			if (this._currentState == FaderState.FADING_OUT)
			{
				return;
			}
			else if (this._currentState == FaderState.FADE_IDLE || this._currentState == FaderState.FADING_IN)
			{
				// When already faded out or fading in, the fade-out counts as done: the entry is
				// taken back and the callback runs synchronously.
				this._onFadeOutActions.RemoveAt(this._onFadeOutActions.Count - 1);
				if (onFadeOut != null)
					onFadeOut();
				return;
			}
			
			this._currentState = FaderState.FADING_OUT;
			this.StartCoroutine(this.FadeAnim.PlayWithCallback(FADER_IN, () =>
			{
	            for(int i=0; i<this._onFadeOutActions.Count; ++i)
	            {
	                if(this._onFadeOutActions[i] != null)
	                    this._onFadeOutActions[i]();
	            }
	            
	            this._onFadeOutActions.Clear();
	            // Set after the loop, so a callback that calls FadeIn still sees FADING_OUT and is
	            // queued, then started by the check below.
	            this._currentState = FaderState.FADE_IDLE;

	            // A fade-in asked for during the fade-out starts now; its callbacks are queued.
	            if (this._onFadeInActions.Count > 0)
	            {
	                // The null entry this adds is skipped when the list runs; state is FADE_IDLE,
	                // so the clip starts.
	                this.FadeIn(null);
	            }
			}));
		}
		
		public void FadeIn(Action onFadeIn)
		{
			this._onFadeInActions.Add(onFadeIn);
			
			if (this._currentState == FaderState.FADING_IN || this._currentState == FaderState.FADING_OUT)
			{
				return;
			}
			else if (this._currentState == FaderState.IDLE)
			{
				// Nothing is faded, so the entry is taken back and the callback runs immediately.
				this._onFadeInActions.RemoveAt(this._onFadeInActions.Count - 1);
				if (onFadeIn != null)
					onFadeIn();
				return;
			}
			
			this._currentState = FaderState.FADING_IN;
			this.StartCoroutine(this.FadeAnim.PlayWithCallback(FADER_OUT, () =>
			{
	            for(int i=0; i<this._onFadeInActions.Count; ++i)
	            {
	                if(this._onFadeInActions[i] != null)
	                    this._onFadeInActions[i]();
	            }
	            
	            this._onFadeInActions.Clear();
	            this._currentState = FaderState.IDLE;
			}));
		}
	}
}
