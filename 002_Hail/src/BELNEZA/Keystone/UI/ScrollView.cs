using UnityEngine;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
	/// <summary>
	/// A SimpleScrollView fed by an IScrollViewDelegate: each cell takes the size of the prefab it
	/// is made from.
	/// </summary>
	public class ScrollView : SimpleScrollView
	{
		private class SizedByPrefab : ISimpleScrollViewDelegate
		{
			private readonly IScrollViewDelegate _delegate;

			public SizedByPrefab(IScrollViewDelegate del)
			{
				_delegate = del;
			}

			public int CellCount() { return _delegate.CellCount(); }
			public string GetCellPath(int index) { return _delegate.GetCellPath(index); }
			public void SetCell(int index, ScrollViewCell cell) { _delegate.SetCell(index, cell); }
			public Vector2 GetCellSize(int index) { return Vector2.zero; }
		}

		public new IScrollViewDelegate Delegate
		{
			set { base.Delegate = value == null ? null : new SizedByPrefab(value); }
		}

		public ScrollRect ScrollRect
		{
			get { return GetComponent<ScrollRect>(); }
		}
	}
}
