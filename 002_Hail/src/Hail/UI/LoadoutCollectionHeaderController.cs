using System;
using TMPro;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// The collection's header, with a button that moves to the next sort mode.
	/// </summary>
	public class LoadoutCollectionHeaderController : LoadoutHeaderController
	{
		[SerializeField] private TextMeshProUGUI _SortText;

		private Action _onClickSort;

		public void SetOnClickSort(CardCollectionAdapter.SortMode mode, Action onClickSort)
		{
			_onClickSort = onClickSort;
			_SortText.text = LocalizationProvider.Localize("ID_SORT_" + mode);
		}

		public void OnClickSort()
		{
			if (_onClickSort != null) _onClickSort();
		}
	}
}
