using UnityEngine;

namespace BELNEZA.Keystone.UI
{
	/// <summary>
	/// A cell of a scroll view; ReuseId is the prefab path it came from, under which the view
	/// pools it for reuse.
	/// </summary>
	public class ScrollViewCell : UIMonoBehaviour
	{
		private RectTransform _rectTransform;

		public string ReuseId { get; set; }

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
	}
}
