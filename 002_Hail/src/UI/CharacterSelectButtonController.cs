/*
 * A character-select button that passes its serialized Hero to the callback given in Init.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BELNEZA.Keystone.UI;

namespace UI
{
	public class CharacterSelectButtonController : ButtonBaseController
	{
		public CharacterSelectController.Heroes Hero;

		private System.Action<CharacterSelectController.Heroes> _onClick;
        // Use this for initialization
        public void Init(System.Action<CharacterSelectController.Heroes> onClick)
		{
			_onClick = onClick;
		}

		/// <summary>
		/// Does nothing if Init has not been called.
		/// </summary>
		public void OnClick()
		{
			if (_onClick != null)
			{
				_onClick(Hero);
			}
		}
	}
}
