/*
 * Init sets the list and the starting entry, and each arrow click moves the index and rewrites the
 * label; GetCurrentIndex reports the pick.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// Picks one text of a list with left and right arrows, wrapping round.
	/// </summary>
	public class ArrowListSelectorController : MonoBehaviour
	{
		[SerializeField] private TextMeshProUGUI _Label;

		private List<string> _items = new List<string>();
		private int _index;

		public void Init(List<string> items, string selected)
		{
			_items = items;
			// An unknown selection gives IndexOf -1, which clamps to the first item. The list is
			// kept by reference.
			_index = Mathf.Max(0, items.IndexOf(selected));
			Refresh();
		}

		public int GetCurrentIndex()
		{
			return _index;
		}

		public void OnClickLeft()
		{
			Move(-1);
		}

		public void OnClickRight()
		{
			Move(1);
		}

		private void Move(int step)
		{
			if (_items.Count == 0) return;
			// Adding Count before the modulo keeps the index non-negative. With 3 items, going
			// left from 0 gives (0 - 1 + 3) % 3 = 2.
			_index = (_index + step + _items.Count) % _items.Count;
			Refresh();
		}

		private void Refresh()
		{
			_Label.text = _items.Count > 0 ? _items[_index] : string.Empty;
		}
	}
}
