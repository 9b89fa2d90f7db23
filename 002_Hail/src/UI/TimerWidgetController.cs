using System;
using System.Collections;
using BELNEZA.Keystone.UI;
using TMPro;
using UnityEngine;

namespace UI
{
	/// <summary>
	/// Counts down to a UTC time in seconds (ITimeProvider's unit) in TimeLabel, once a second, through
	/// the format ("{0}" is the time left; an empty format shows the time alone), then calls onEnd once.
	/// </summary>
	public class TimerWidgetController : UIMonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _TimeLabel;

		public TextMeshProUGUI TimeLabel
		{
			get { return _TimeLabel; }
		}

		public void Init(double endTime, Action onEnd, string format = "")
		{
			StopAllCoroutines();
			if (gameObject.activeInHierarchy)
				StartCoroutine(CountDown(endTime, onEnd, string.IsNullOrEmpty(format) ? "{0}" : format));
		}

		IEnumerator CountDown(double endTime, Action onEnd, string format)
		{
			while (true)
			{
				double left = Math.Ceiling(endTime - TimeProvider.GetUTCTime());
				if (left <= 0)
					break;
				TimeLabel.text = string.Format(format, FormatTime(TimeSpan.FromSeconds(left)));
				yield return new WaitForSeconds(1f);
			}
			TimeLabel.text = string.Format(format, FormatTime(TimeSpan.Zero));
			if (onEnd != null)
				onEnd();
		}

		static string FormatTime(TimeSpan t)
		{
			if (t.TotalDays >= 1)
				return string.Format("{0}d {1}h", (int)t.TotalDays, t.Hours);
			if (t.TotalHours >= 1)
				return string.Format("{0}h {1:00}m", (int)t.TotalHours, t.Minutes);
			return string.Format("{0}:{1:00}", t.Minutes, t.Seconds);
		}
	}
}
