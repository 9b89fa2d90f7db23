// Stand-in for the LeanTween plug-in: tweens that run on the engine's player loop.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType
{
	linear, easeInBack, punch
}

/// <summary>One running tween: waits its delay, takes its start value, then eases towards the end
/// value each frame and calls back once when it gets there.</summary>
public class LTDescr
{
	internal GameObject target;
	internal float time;
	internal Action start;
	internal Action<float> apply;

	private float _delay;
	private float _passed;
	private bool _started;
	private Func<float, float> _ease = t => t;
	private Action _onStart;
	private Action _onComplete;

	public LTDescr setDelay(float delay)
	{
		_delay = delay;
		return this;
	}

	public LTDescr setOnStart(Action onStart)
	{
		_onStart = onStart;
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		_onComplete = onComplete;
		return this;
	}

	public LTDescr setEase(LeanTweenType easeType)
	{
		switch (easeType)
		{
			case LeanTweenType.easeInBack:
				_ease = t => t * t * (2.70158f * t - 1.70158f);
				break;
			case LeanTweenType.punch:
				// Out to the end value and back to the start, in shrinking swings.
				_ease = t => Mathf.Sin(t * Mathf.PI * 4f) * (1f - t) * (1f - t) * (1f - t);
				break;
			default:
				_ease = t => t;
				break;
		}
		return this;
	}

	/// <summary>Eases along the curve: its value at the fraction of the time passed.</summary>
	public LTDescr setEase(AnimationCurve easeCurve)
	{
		_ease = easeCurve.Evaluate;
		return this;
	}

	public LTDescr setEaseOutBack()
	{
		_ease = t => 1f + (t - 1f) * (t - 1f) * (2.70158f * (t - 1f) + 1.70158f);
		return this;
	}

	public LTDescr setEaseInOutBack()
	{
		const float s = 1.70158f * 1.525f;
		_ease = t => t < 0.5f
			? 2f * t * t * ((s + 1f) * 2f * t - s)
			: 0.5f * ((2f * t - 2f) * (2f * t - 2f) * ((s + 1f) * (2f * t - 2f) + s) + 2f);
		return this;
	}

	/// <summary>Advances the tween by a frame; true once it has reached its end.</summary>
	internal bool Step(float dt)
	{
		if (_delay > 0f)
		{
			_delay -= dt;
			if (_delay > 0f) return false;
			dt = -_delay;
		}
		if (!_started)
		{
			_started = true;
			start?.Invoke();
			_onStart?.Invoke();
		}
		_passed += dt;
		float ratio = time > 0f ? Mathf.Clamp01(_passed / time) : 1f;
		apply(_ease(ratio));
		return ratio >= 1f;
	}

	internal void Complete()
	{
		_onComplete?.Invoke();
	}
}

public static class LeanTween
{
	/// <summary>Whether LeanTween's complaints are logged as errors (true) or plain messages.</summary>
	public static bool throwErrors = true;

	private static readonly List<LTDescr> _tweens = new List<LTDescr>();
	private static Runner _runner;

	private sealed class Runner : MonoBehaviour
	{
		private void Update()
		{
			LeanTween.Update(Time.deltaTime);
		}
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time)
	{
		Vector3 from = Vector3.zero;
		return Push(gameObject, time, () => from = gameObject.transform.position,
			r => gameObject.transform.position = from + (to - from) * r);
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		Vector3 from = Vector3.zero;
		return Push(gameObject, time, () => from = gameObject.transform.localScale,
			r => gameObject.transform.localScale = from + (to - from) * r);
	}

	public static LTDescr alphaCanvas(CanvasGroup canvasGroup, float to, float time)
	{
		float from = 0f;
		return Push(canvasGroup.gameObject, time, () => from = canvasGroup.alpha,
			r => canvasGroup.alpha = from + (to - from) * r);
	}

	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		return Push(gameObject, time, null, r => callOnUpdate(from + (to - from) * r));
	}

	/// <summary>Stops every tween on the object where it stands, without its completion call.</summary>
	public static void cancel(GameObject gameObject)
	{
		_tweens.RemoveAll(t => t.target == gameObject);
	}

	private static LTDescr Push(GameObject gameObject, float time, Action start, Action<float> apply)
	{
		if (gameObject == null)
		{
			if (throwErrors) Debug.LogError("LeanTween - Trying to tween a null object.");
			else Debug.Log("LeanTween - Trying to tween a null object.");
			return null;
		}
		if (_runner == null)
		{
			GameObject go = new GameObject("~LeanTween");
			go.hideFlags = HideFlags.HideAndDontSave;
			UnityEngine.Object.DontDestroyOnLoad(go);
			_runner = go.AddComponent<Runner>();
		}
		LTDescr tween = new LTDescr { target = gameObject, time = time, start = start, apply = apply };
		_tweens.Add(tween);
		return tween;
	}

	private static void Update(float dt)
	{
		foreach (LTDescr tween in _tweens.ToArray())
		{
			if (!_tweens.Contains(tween)) continue;
			if (tween.target == null)
			{
				_tweens.Remove(tween);
				continue;
			}
			if (!tween.Step(dt)) continue;
			_tweens.Remove(tween);
			tween.Complete();
		}
	}
}
