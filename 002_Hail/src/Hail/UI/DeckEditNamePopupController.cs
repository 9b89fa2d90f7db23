using System;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace Hail.UI
{
	/// <summary>
	/// Renames a deck: saves the typed name on the deck and hands it back.
	/// </summary>
	public class DeckEditNamePopupController : WindowController
	{
		[SerializeField] private TextInputController _Name;

		private int _deckId;
		private Action<string> _onNameChanged;

		public void Init(int deckId, string deckName, Action<string> onNameChanged)
		{
			_deckId = deckId;
			_onNameChanged = onNameChanged;
			_Name.SetCurrentText(deckName);
		}

		public void OnClickConfirm()
		{
			string name = _Name.GetCurrentText().Trim();
			if (!string.IsNullOrEmpty(name))
			{
				CardManager.Instance.GetDeckById(_deckId).Name = name;
				CardManager.Instance.CallUpdateDecks();
				if (_onNameChanged != null) _onNameChanged(name);
			}
			Close();
		}
	}
}
