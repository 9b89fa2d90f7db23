using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
	/// <summary>
	/// A swipeable TabView: the pages stay shown side by side in the ScrollRect's content, one view
	/// wide each, and selecting a page scrolls to it.
	/// </summary>
	[RequireComponent(typeof(ScrollRect))]
	public class ScrollTabView : TabView, IBeginDragHandler, IEndDragHandler
	{
		private ScrollRect ScrollRect
		{
			get { return GetComponent<ScrollRect>(); }
		}

		public bool Dragging { get; private set; }

		protected override Transform Container
		{
			get { return ScrollRect.content; }
		}

		protected override void ShowTab(int index, bool show)
		{
		}

		protected override void OnTabsBuilt()
		{
			float width = ((RectTransform)transform).rect.width;
			for (int i = 0; i < TabCount; i++)
			{
				RectTransform page = (RectTransform)GetTab(i).transform;
				page.sizeDelta = new Vector2(width, page.sizeDelta.y);
				page.anchoredPosition = new Vector2(i * width, page.anchoredPosition.y);
			}

			RectTransform content = ScrollRect.content;
			content.sizeDelta = new Vector2(TabCount * width, content.sizeDelta.y);
		}

		public override void SelectTab(int index, bool immediate = false)
		{
			base.SelectTab(index, immediate);
			ForceStartPosition();
		}

		public void ScrollToIndex(int index, bool immediate)
		{
			SelectTab(index, immediate);
		}

		/// <summary>
		/// Puts the content at the selected page.
		/// </summary>
		public void ForceStartPosition()
		{
			if (CurrentTab >= 0)
			{
				ScrollRect.horizontalNormalizedPosition = TabCount > 1 ? (float)CurrentTab / (TabCount - 1) : 0f;
			}
		}

		public void ToggleScrollView(bool on)
		{
			ScrollRect.horizontal = on;
		}

		public void OnBeginDrag(PointerEventData eventData)
		{
			Dragging = true;
		}

		public void OnEndDrag(PointerEventData eventData)
		{
			Dragging = false;
		}
	}
}
