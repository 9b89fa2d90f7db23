using System;
using System.Collections;
using TMPro;
using UnityEngine;

namespace UI
{
	public static class TMProExtension
	{
		/// <summary>
		/// Sets the label's text; a missing label is skipped.
		/// </summary>
		public static void Text(this TextMeshProUGUI label, string text)
		{
			if (label != null)
			{
				label.text = text;
			}
		}

		/// <summary>
		/// Counts the label up or down from startAmount to targetAmount over duration seconds,
		/// after delayStart, then calls onComplete.
		/// </summary>
		public static void Animate(this TextMeshProUGUI label, int startAmount, int targetAmount, Action onComplete = null, float duration = 1.0f, float delayStart = 0.0f)
		{
			label.StartCoroutine(Count(label, startAmount, targetAmount, onComplete, duration, delayStart));
		}

		/// <summary>
		/// Writes text into the label a character at a time over duration seconds.
		/// </summary>
		public static void Animate(this TextMeshProUGUI label, string text, float duration)
		{
			label.StartCoroutine(Write(label, text, duration));
		}

		private static IEnumerator Write(TextMeshProUGUI label, string text, float duration)
		{
			for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
			{
				label.text = text.Substring(0, (int)(text.Length * elapsed / duration));
				yield return null;
			}
			label.text = text;
		}

		private static IEnumerator Count(TextMeshProUGUI label, int startAmount, int targetAmount, Action onComplete, float duration, float delayStart)
		{
			label.text = startAmount.ToString();
			if (delayStart > 0f)
			{
				yield return new WaitForSeconds(delayStart);
			}

			for (float elapsed = 0f; elapsed < duration; elapsed += Time.deltaTime)
			{
				label.text = ((int)Mathf.Lerp(startAmount, targetAmount, elapsed / duration)).ToString();
				yield return null;
			}

			label.text = targetAmount.ToString();
			if (onComplete != null)
			{
				onComplete();
			}
		}
	}
}
