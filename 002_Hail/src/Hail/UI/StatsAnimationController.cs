using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// Brings a list of stat widgets in one after another, then calls back. Without animation they
	/// all show at once.
	/// </summary>
	public class StatsAnimationController : MonoBehaviour
	{
		[SerializeField]
		private float _DelayBetweenStats = 0.25f;

		public void AnimateStatList(List<StatWidgetBaseController> stats, bool animate, Action onComplete)
		{
			StopAllCoroutines();
			for (int i = 0; i < stats.Count; i++)
			{
				stats[i].gameObject.SetActive(!animate);
			}
			if (animate)
			{
				StartCoroutine(AnimateIn(stats, onComplete));
			}
			else if (onComplete != null)
			{
				onComplete();
			}
		}

		private IEnumerator AnimateIn(List<StatWidgetBaseController> stats, Action onComplete)
		{
			for (int i = 0; i < stats.Count; i++)
			{
				yield return new WaitForSeconds(_DelayBetweenStats);
				stats[i].gameObject.SetActive(true);
			}
			if (onComplete != null)
			{
				onComplete();
			}
		}
	}
}
