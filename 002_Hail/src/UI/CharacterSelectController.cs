/*
 * Sets up character selection: it collects the buttons under ButtonsContainer, disables heroes
 * that are not selectable, and keeps one selected hero by switching button states. Selections come
 * from button clicks and from CharacterSelectScrollController, and Human is selected on Start.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using BELNEZA.Keystone.UI;

namespace UI
{
	public class CharacterSelectController : MonoBehaviour
	{
		public enum Heroes
		{
			None, 
			Human, 
			Orc, 
			Elf, 
			Dwarf, 
			Goblin, 
		}

		public Transform ButtonsContainer;
		public CharacterSelectScrollController ScrollSelectController;

		public List<Heroes> SelectableCharacters = new List<Heroes>();

		private Heroes _lastSelectedHero = Heroes.None;

		private Dictionary<Heroes, CharacterSelectButtonController> _characterButtons = new Dictionary<Heroes, CharacterSelectButtonController>();

		// Use this for initialization
		void Start () 
		{
			CharacterSelectButtonController[] buttons = ButtonsContainer.GetComponentsInChildren<CharacterSelectButtonController>();
			for (int i = 0; i < buttons.Length; i++) 
			{
				// Unselectable heroes are disabled but still wired and registered. Two buttons
				// with the same Hero would make Dictionary.Add throw.
				if (!SelectableCharacters.Contains(buttons[i].Hero))
				{
					buttons[i].SetState(ButtonState.DISABLED, true);
				}
				buttons[i].Init(OnCharacterSelected);
				_characterButtons.Add(buttons[i].Hero, buttons[i]);
			}

			ScrollSelectController.Init(SelectCharacter);

			// With no previous hero, this first pick skips the scroll. A Human button must exist,
			// or the dictionary lookup throws.
			OnCharacterSelected(Heroes.Human);
		}

		private void OnCharacterSelected(Heroes heroClicked) 
		{
			// Clicks are ignored while the scroll animation runs.
			if (ScrollSelectController.Scrolling) return;

			if (heroClicked != _lastSelectedHero) 
			{
				if (_lastSelectedHero != Heroes.None)
				{
					// The scroll target is the button's sibling index divided by the last index of
					// the selectable list. With two selectable heroes, sibling index 1 scrolls to
					// 1/1 = 1.
					int position = SelectableCharacters.Count - 1;
					ScrollSelectController.Scroll(_characterButtons[heroClicked].transform.GetSiblingIndex(), position);
				}
				SelectCharacter(heroClicked);
			}			
		}

		private void SelectCharacter(Heroes selected)
		{
			if (_lastSelectedHero != Heroes.None)
			{
                // The previous hero's button goes back to ACTIVE before the new one becomes
                // SELECTED.
                _characterButtons[_lastSelectedHero].SetState(ButtonState.ACTIVE, true);
			}
			_lastSelectedHero = selected;
			_characterButtons[selected].SetState(ButtonState.SELECTED, true);
        }
	}
}
