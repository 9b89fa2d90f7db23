using System;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// Picks a number between a minimum and a maximum with left and right arrows.
	/// </summary>
	public class ArrowNumberSelectorController : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _Label;
		[SerializeField] private int _Step = 1;

		private int _min;
		private int _max;
		private int _current;
		private Action _onChanged;

		/// <summary>
		/// A negative start begins at the minimum.
		/// </summary>
		public void Init(int min, int max, int start = -1, Action onChanged = null)
		{
			_min = min;
			_max = max;
			_onChanged = onChanged;
			SetSelection(start < 0 ? min : start);
		}

		public int GetCurrentAmount()
		{
			return _current;
		}

		public void SetSelection(int amount)
		{
			_current = Mathf.Clamp(amount, _min, _max);
			_Label.text = _current.ToString();
		}

		public void OnClickLeft()
		{
			Change(-_Step);
		}

		public void OnClickRight()
		{
			Change(_Step);
		}

		private void Change(int delta)
		{
			SetSelection(_current + delta);
			if (_onChanged != null) _onChanged();
		}
	}
}
