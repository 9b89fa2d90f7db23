// Stand-in for the LeanTween plug-in: tweens of a canvas group's alpha, a position, a scale or a
// value, each eased over its time in game time on the player loop, then its completion callback.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum LeanTweenType { linear, easeOutBack, easeInBack, easeInOutBack, punch }

public class LTDescr
{
	internal GameObject target;
	internal Action<float> apply;
	internal float time;
	internal float delay;
	internal float elapsed;
	internal bool started;
	internal Func<float, float> ease = t => t;
	internal Action onStart;
	internal Action onComplete;

	public LTDescr setDelay(float delay)
	{
		this.delay = delay;
		return this;
	}

	public LTDescr setEase(LeanTweenType easeType)
	{
		ease = LeanTween.Ease(easeType);
		return this;
	}

	public LTDescr setEase(AnimationCurve curve)
	{
		ease = curve.Evaluate;
		return this;
	}

	public LTDescr setEaseOutBack() { return setEase(LeanTweenType.easeOutBack); }
	public LTDescr setEaseInOutBack() { return setEase(LeanTweenType.easeInOutBack); }

	public LTDescr setOnStart(Action onStart)
	{
		this.onStart = onStart;
		return this;
	}

	public LTDescr setOnComplete(Action onComplete)
	{
		this.onComplete = onComplete;
		return this;
	}
}

public class LeanTween : MonoBehaviour
{
	private static readonly List<LTDescr> _tweens = new List<LTDescr>();
	private static LeanTween _runner;

	public static bool throwErrors = true;

	public static LTDescr alphaCanvas(CanvasGroup group, float to, float time)
	{
		float from = group.alpha;
		return Add(group.gameObject, time, t => group.alpha = Mathf.LerpUnclamped(from, to, t));
	}

	public static LTDescr move(GameObject gameObject, Vector3 to, float time)
	{
		Vector3 from = gameObject.transform.position;
		return Add(gameObject, time, t => gameObject.transform.position = Vector3.LerpUnclamped(from, to, t));
	}

	public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
	{
		Vector3 from = gameObject.transform.localScale;
		return Add(gameObject, time, t => gameObject.transform.localScale = Vector3.LerpUnclamped(from, to, t));
	}

	public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
	{
		return Add(gameObject, time, t => callOnUpdate(Mathf.LerpUnclamped(from, to, t)));
	}

	/// <summary>Stops the object's tweens where they are, without their completion.</summary>
	public static void cancel(GameObject gameObject)
	{
		_tweens.RemoveAll(d => d.target == gameObject);
	}

	private static LTDescr Add(GameObject target, float time, Action<float> apply)
	{
		if (_runner == null)
		{
			GameObject go = new GameObject("~LeanTween");
			DontDestroyOnLoad(go);
			_runner = go.AddComponent<LeanTween>();
		}
		LTDescr d = new LTDescr { target = target, time = time, apply = apply };
		_tweens.Add(d);
		return d;
	}

	/// <summary>The easing over 0..1; the "back" ones overshoot, punch swings and settles back at 0.</summary>
	internal static Func<float, float> Ease(LeanTweenType type)
	{
		const float s = 1.70158f;
		switch (type)
		{
			case LeanTweenType.easeInBack: return t => t * t * ((s + 1f) * t - s);
			case LeanTweenType.easeOutBack: return t => { t -= 1f; return t * t * ((s + 1f) * t + s) + 1f; };
			case LeanTweenType.easeInOutBack: return t => t < 0.5f
				? 2f * t * t * ((s * 1.525f + 1f) * 2f * t - s * 1.525f)
				: 1f + 2f * (t - 1f) * (t - 1f) * ((s * 1.525f + 1f) * 2f * (t - 1f) + s * 1.525f);
			case LeanTweenType.punch: return t => Mathf.Sin(t * Mathf.PI * 4f) * (1f - t);
			default: return t => t;
		}
	}

	private void Update()
	{
		foreach (LTDescr d in _tweens.ToArray())
		{
			if (!_tweens.Contains(d)) continue;
			if (d.target == null)
			{
				_tweens.Remove(d);
				continue;
			}
			d.elapsed += Time.deltaTime;
			if (d.elapsed < d.delay) continue;
			if (!d.started)
			{
				d.started = true;
				d.onStart?.Invoke();
			}
			float ratio = d.time > 0f ? Mathf.Clamp01((d.elapsed - d.delay) / d.time) : 1f;
			d.apply(d.ease(ratio));
			if (ratio < 1f) continue;
			_tweens.Remove(d);
			d.onComplete?.Invoke();
		}
	}
}
