/*
 * Forwards text and color to a legacy UI Text, falling back to the Text on the same object when
 * none is assigned in the inspector.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Hail.UI
{
	[DisallowMultipleComponent]
	public class TextController : MonoBehaviour
	{
		[SerializeField]
		private Text _TextComponent;


		private Text textComponent
		{
			get
			{
				if (_TextComponent == null)
				{
					_TextComponent = GetComponent<Text>();
				}

				return _TextComponent;
			}
		}

		public string text
		{
			get
			{
				return textComponent.text;
			}

			set
			{
				textComponent.text = value;
			}
		}

		public Color color
		{
			get
			{
				return textComponent.color;
			}

			set
			{
				textComponent.color = value;
			}
		}

	}
}
