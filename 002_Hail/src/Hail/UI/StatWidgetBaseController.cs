using System;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// A row of a stats list that can start hidden and be shown in turn.
	/// </summary>
	public class StatWidgetBaseController : MonoBehaviour
	{
		public void SetHidden(bool hidden)
		{
			gameObject.SetActive(!hidden);
		}

		public virtual void AnimateIn(Action onComplete)
		{
			SetHidden(false);
			if (onComplete != null) onComplete();
		}
	}
}
