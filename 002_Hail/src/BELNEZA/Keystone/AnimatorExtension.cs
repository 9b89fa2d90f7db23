using System.Collections;
using UnityEngine;

namespace BELNEZA.Keystone
{
    /// <summary>
    /// Collection of extension methods for the Animator class.
    /// </summary>
    public static class AnimatorExtension
    {
        /// <summary>
        /// Evaluate a Unity Animation at a specific time.
        /// </summary>
        /// <remarks>
        /// Use to retain reference to original state.  Animation is left in the original state after call returns.
        /// </remarks>
        /// <param name="anim">Animation component.</param>
        /// <param name="id">Animation clip identifier.</param>
        /// <param name="time">Time (seconds).</param>
        public static void SampleAtTime(this Animation anim, string id, float time)
        {
            // GetClip returns null for an unknown id, and indexing anim[id] on an unknown name
            // would not give a usable state, so an unknown clip is a silent no-op.
            AnimationClip clipRef = anim.GetClip(id);
            if (clipRef == null)
                return;

            // The state is enabled at full weight only for the one Sample call and then disabled
            // again, so the pose is written without the clip being left playing.
            anim[id].time = time;
            anim[id].enabled = true;
            anim[id].weight = 1f;
            anim.Sample();
            anim[id].enabled = false;
        }

        /// <summary>
        /// Set check bool - using GameObject's flattened hierchy for "state".
        /// </summary>
        /// <param name="animator">Animator component.</param>
        /// <param name="id">Animation state identifier.</param>
        /// <param name="value">Animation value.</param>
        public static void SetBoolIgnore(this Animator animator, string id, bool value)
        {
            // Calls are dropped while the Animator is disabled or its own GameObject is inactive;
            // activeSelf ignores parents, so an inactive parent does not block the call.
            if (!animator.enabled || !animator.gameObject.activeSelf)
                return;

            animator.SetBool(id, value);
        }

        /// <summary>
        /// Set animation trigger - using GameObject's flattened hierchy for "state".
        /// </summary>
        /// <param name="animator">Animator component.</param>
        /// <param name="id">Animation trify identifier.</param>
        public static void SetTriggerIgnore(this Animator animator, string id)
        {
            if (!animator.enabled || !animator.gameObject.activeSelf)
                return;

            animator.SetTrigger(id);
        }
        
        /// <summary>
        /// Start Animator's clip for state and wait for clip to complete before calling onComplete.
        /// </summary>
        /// <param name="animator">Animator component.</param>
        /// <param name="stateName">State name.</param>
        /// <param name="onComplete">Callback.</param>
        /// <returns>IEnumerator for coroutine.</returns>
        public static IEnumerator TriggerWithCallback(this Animator animator, string stateName, System.Action onComplete)
        {
            // Fire off trigger.
            animator.SetTrigger(stateName);

            // Wait to enter state.
            while(!animator.GetCurrentAnimatorStateInfo(0).IsName(stateName))
                yield return null;

            // Wait to exit state.
            while(animator.GetCurrentAnimatorStateInfo(0).IsName(stateName))
                yield return null;

            // Execute completion hook.
            if(onComplete != null)
                onComplete();
        }

        
        
        /// <summary>
        /// Start Animator's clip for state and wait for clip to complete before calling onComplete.
        /// </summary>
        /// <param name="animator">Animator component.</param>
        /// <param name="stateName">State name.</param>
        /// <param name="onComplete">Callback.</param>
        /// <returns>IEnumerator for coroutine.</returns>
        public static IEnumerator TriggerWithTimeout(this Animator animator, string stateName, System.Action onComplete)
        {
            // Fire off trigger.
            animator.SetTrigger(stateName);
            
            // Wait to enter state.
            float seconds = animator.GetCurrentAnimatorStateInfo(0).length;

            // The length is read in the same frame as the trigger, before any transition, so it is
            // the length of the state that was current then, not necessarily the one triggered.
            yield return new WaitForSeconds(seconds);
            
            // Execute completion hook.
            if(onComplete != null)
                onComplete();
        }

        /// <summary>
        /// Set animator's bool for state and wait for boolean value to change before calling onComplete.
        /// </summary>
        /// <remarks>
        /// Used for looped animations.
        /// </remarks>
        /// <param name="animator">Animator component.</param>
        /// <param name="stateName">State name.</param>
        /// <param name="set">State value.</param>
        /// <param name="onComplete">Callback.</param>
        /// <returns>IEnumerator for coroutine.</returns>
        public static IEnumerator SetBoolWithCallback(this Animator animator, string stateName, bool set, System.Action onComplete)
        {
            // Fire off set bool.
            animator.SetBool(stateName, set);

            // Wait to enter state.
            while(!animator.GetCurrentAnimatorStateInfo(0).IsName(stateName))
                yield return null;

            // Wait to exit state.
            while(animator.GetCurrentAnimatorStateInfo(0).IsName(stateName))
                yield return null;

            // Execute completion hook.
            if(onComplete != null)
                onComplete();
        }
       
        /// <summary>
        /// Set animator's bool for state and wait for boolean value to change before calling onComplete.
        /// </summary>
        /// <remarks>
        /// Used for looped animations.
        /// </remarks>
        /// <param name="animator">Animator component.</param>
        /// <param name="stateName">State name.</param>
        /// <param name="seconds">Amount of time in seconds to wait before turning off state value.</param>
        /// <param name="onComplete">Callback.</param>
        /// <returns>IEnumerator for coroutine.</returns>
        public static IEnumerator SetBoolForTime(this Animator animator, string stateName, float seconds, System.Action onComplete)
        {
            // Fire off set bool.
            animator.SetBool(stateName, true);
            
            // WaitForSeconds runs on scaled time, so a time scale of zero holds the bool at true
            // indefinitely.
            yield return new WaitForSeconds(seconds);

            animator.SetBool(stateName, false);
            
            // Execute completion hook.
            if(onComplete != null)
                onComplete();
        }
        
        /// <summary>
        /// Play unity animation for state and wait for clip to complete before calling onComplete.
        /// </summary>
        /// <param name="animation">Animation component.</param>
        /// <param name="name">State name.</param>
        /// <param name="onComplete">Completion hook.</param>
        /// <returns>IEnumerator for coroutine.</returns>
        public static IEnumerator PlayWithCallback(this Animation animation, string name, System.Action onComplete)
        {
            // When the clip cannot be played, the callback still runs once, so callers chaining on
            // it are never left waiting.
            if (!IsAnimationValid(animation, name))
            {
                if (onComplete != null)
                    onComplete ();
                yield break;
            }

            // Kick off clip.
            animation.Play(name);

            // Wait to complete.
            while(animation.IsPlaying(name))
                yield return null;

            // Execute completion hook.
            if(onComplete != null)
                onComplete();
        }

        /// <summary>
        /// Play unity animation for state and wait for clip to complete before calling onComplete.
        /// </summary>
        /// <param name="animation">Animation component.</param>
        /// <param name="onComplete">Completion hook.</param>
        /// <returns>IEnumerator for coroutine.</returns>
        public static IEnumerator PlayWithCallback(this Animation animation, System.Action onComplete)
        {
            // With no name given, validity is judged on the component's default clip, the same one
            // that Play() with no arguments starts.
            if (!IsAnimationValid(animation, null))
            {
                if (onComplete != null)
                    onComplete();
                yield break;
            }

            // Kick off clip.
            animation.Play();

            // Wait to complete.
            while(animation.isPlaying)
                yield return null;

            // Execute completion hook.
            if(onComplete != null)
                onComplete();
        }

        /// <summary>
        /// Check if unity animation clip is valid.
        /// </summary>
        /// <remarks>
        /// Note: Code assumes "legacy" animation target.
        /// </remarks>
        /// <returns><c>true</c>, if valid, <c>false</c> otherwise.</returns>
        /// <param name="animation">Animation component.</param>
        /// <param name="clipName">Clip name.</param>
        private static bool IsAnimationValid(Animation animation, string clipName = null)
        {
            if(animation == null)
                return false;

            // The default clip is the fallback, used whenever clipName is null or empty.
            AnimationClip animationClip = animation.clip;
            if (!string.IsNullOrEmpty(clipName))
            {
                animationClip = animation.GetClip(clipName);
            }

            if(animationClip == null)
                return false;

            // Looping or ping-pong clips are rejected because IsPlaying would never turn false and
            // the wait loop below would never end.
            if (animationClip.wrapMode != WrapMode.Default && animationClip.wrapMode != WrapMode.Once)
                return false;

            return true;
        }
    }
}
