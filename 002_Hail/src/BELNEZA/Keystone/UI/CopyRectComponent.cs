/*
 * Resizes its own RectTransform to the height and/or width of a reference rect, hiding itself
 * through the required CanvasGroup until the copy is done. CopyRect, also run at Start, sets alpha
 * to 0 and starts a coroutine that waits to the end of the frame, copies the size, then restores
 * alpha to 1.
 */
using UnityEngine;
using System.Collections;
using NaughtyAttributes;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{

	[RequireComponent(typeof(CanvasGroup))]
	public class CopyRectComponent : MonoBehaviour
	{
		[SerializeField]
		private RectTransform ReferenceRect;

		public bool CopyHeight;
		public bool CopyWidth;

		private RectTransform _rectTransform;
		private CanvasGroup _canvasGroup;


		public RectTransform RectTransform
		{
			get
			{
				if (_rectTransform == null)
				{
					_rectTransform = GetComponent<RectTransform>();
				}

				return _rectTransform;
			}
		}

		public CanvasGroup CanvasGroup
		{
			get
			{
				if (_canvasGroup == null)
				{
					_canvasGroup = GetComponent<CanvasGroup>();
				}

				return _canvasGroup;
			}
		}

		void Start()
		{
			CopyRect();
		}

		private IEnumerator WaitFrame()
		{
			yield return new WaitForEndOfFrame();

			if (ReferenceRect != null)
			{
				Copy(RectTransform, ReferenceRect);
			}

			// Alpha returns to 1 even when no reference is set.
			CanvasGroup.alpha = 1f;
		}

		public void CopyRect()
		{
			CanvasGroup.alpha = 0f;
			StartCoroutine(WaitFrame());
		}

		private void Copy(RectTransform thisRect, RectTransform referenceRect)
		{
			Vector2 size = thisRect.rect.size;

			if (CopyHeight)
			{
				size.y = referenceRect.rect.size.y;
			}

			if (CopyWidth)
			{
				size.x = referenceRect.rect.size.x;
			}

			// sizeDelta equals the rect size only when both anchors coincide; with stretched
			// anchors it is an offset from the anchor span.
			thisRect.sizeDelta = size;
		}

	}
}
