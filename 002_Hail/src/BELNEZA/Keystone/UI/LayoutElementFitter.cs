/*
 * Keeps a LayoutElement's preferred size in step with an AspectRatioFitter on the same object, so
 * parent layout groups reserve the fitted size. Children are hidden on Start and shown again one
 * frame later.
 */
using UnityEngine;
using System.Collections;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
	[ExecuteInEditMode]
	public class LayoutElementFitter : LayoutElement
	{
		RectTransform _rectTransform;
		AspectRatioFitter _fitter;

		protected override void Awake()
		{
			base.Awake();
			_rectTransform = GetComponent<RectTransform>();
			_fitter = GetComponent<AspectRatioFitter>();
		}

		void Start () 
		{
			for(var i = 0; i < transform.childCount; i++)
			{
				transform.GetChild(i).gameObject.SetActive(false);
			}

			// Children come back only after one yielded frame, once the first layout pass has run
			// with them hidden.
			StartCoroutine(WaitForLayout(()=> {
				for(var i = 0; i < transform.childCount; i++)
				{
					transform.GetChild(i).gameObject.SetActive(true);
				}
			}));
		}

		void Update () 
		{
			if(_fitter == null)
			{
				return;
			}

			if(_fitter.aspectMode == AspectRatioFitter.AspectMode.HeightControlsWidth)
			{
				// Example: a height of 100 with ratio 1.5 gives a preferred width of 150, and
				// WidthControlsHeight with a width of 300 gives a preferred height of 200.
				var value = _rectTransform.rect.height * _fitter.aspectRatio;
				if(preferredWidth != value)
				{
					preferredWidth = value;					
				}
			}
			else if(_fitter.aspectMode == AspectRatioFitter.AspectMode.WidthControlsHeight)
			{
				var value = _rectTransform.rect.width / _fitter.aspectRatio;
				if(preferredHeight != value)
				{
					preferredHeight = value;
				}
			}
		}

		IEnumerator WaitForLayout(System.Action onComplete)
		{
			yield return null;
			onComplete();
		}
	}
}
