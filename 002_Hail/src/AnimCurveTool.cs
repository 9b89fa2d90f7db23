using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Moves its object from one point to another along Curve (0 at the start, 1 at the end) over
/// Duration seconds, the given number of times, then calls back.
/// </summary>
public class AnimCurveTool : MonoBehaviour
{
	public AnimationCurve Curve;
	public float Duration = 1f;

	public void Animate(Vector3 from, Vector3 to, Action onComplete, int times)
	{
		StopAllCoroutines();
		StartCoroutine(Run(from, to, onComplete, times));
	}

	IEnumerator Run(Vector3 from, Vector3 to, Action onComplete, int times)
	{
		for (int n = 0; n < times; n++)
		{
			for (float t = 0f; t < Duration; t += Time.deltaTime)
			{
				float k = Curve != null ? Curve.Evaluate(t / Duration) : t / Duration;
				transform.position = from + (to - from) * k;
				yield return null;
			}
			transform.position = to;
		}
		if (onComplete != null)
		{
			onComplete();
		}
	}
}
