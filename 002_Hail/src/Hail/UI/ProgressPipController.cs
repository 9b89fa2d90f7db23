using System;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// One pip of a progress row: an icon and a bar that is filled or empty.
	/// </summary>
	public class ProgressPipController : MonoBehaviour
	{
		[SerializeField] private GameObject _Icon;
		[SerializeField] private GameObject _Bar;

		public void ToggleIcon(bool on)
		{
			_Icon.SetActive(on);
		}

		public void ToggleBar(bool on)
		{
			_Bar.SetActive(on);
		}

		public void PlayFill(Action onComplete)
		{
			ToggleBar(true);
			if (onComplete != null) onComplete();
		}
	}
}
