using UnityEngine;
using UnityEngine.UI;

namespace UI
{
	/// <summary>
	/// An image that shows one of two sprites, on or off.
	/// </summary>
	public class ToggleImageWidgetController : MonoBehaviour
	{
		[SerializeField]
		private Image _Image;

		[SerializeField]
		private Sprite _OnSprite;

		[SerializeField]
		private Sprite _OffSprite;

		public void Toggle(bool on)
		{
			_Image.sprite = on ? _OnSprite : _OffSprite;
		}
	}
}
