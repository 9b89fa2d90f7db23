/*
 * Keeps one button of a list in the SELECTED state, like a radio group. Init stores the list and
 * an optional delegate, hooks each button's onClick to OnButtonClick, then clicks the default
 * index. OnButtonClick turns the button into its index and passes it to SelectButton, which lets
 * the delegate veto a change before swapping button states. _selectedBtn holds the shared
 * selection and starts at 0.
 */
using System.Collections.Generic;
using BELNEZA.Keystone;
using BELNEZA.Keystone.UI;
using UnityEngine;

namespace BELNEZA.Keystone.UI
{
	public class ButtonBaseToggleGroup : MonoBehaviour 
	{
		[SerializeField]
		private List<ButtonBaseController> _Buttons;

		[SerializeField]
		private bool _SetupOnStart;

		public int SelectedButton
		{
			get
			{
				return _selectedBtn;
			}
		}

		protected IButtonBaseToggleGroupDelegate _delegate;
		protected List<ButtonBaseController> _buttons;

		private int _selectedBtn = 0;

		public int ButtonCount
		{
			get
			{
				return _buttons.Count;
			}
		}

		void Start()
		{
			if (_SetupOnStart)
			{
				if(_Buttons != null && _Buttons.Count > 0)
				{
					// Inspector setup runs only if Init has not already supplied a non-empty list,
					// so an earlier Init call takes priority.
					if(_buttons == null || _buttons.Count <= 0)
					{
						Init(_Buttons, null, 0);
					}
				}
			}
		}

		public void Init(List<ButtonBaseController> buttons, IButtonBaseToggleGroupDelegate del, int defaultSelected = 0) 
		{
			_delegate = del;
			_buttons = buttons;

			this.Setup();

			ClickButton(defaultSelected);
		}

		public void Init(IButtonBaseToggleGroupDelegate del, int defaultSelected = 0) 
		{
			_delegate = del;
			_buttons = _Buttons;

			this.Setup();

			ClickButton(defaultSelected);
		}

		private void Setup() 
		{
			foreach (var btn in _buttons) 
			{	
				btn.onClick.AddListener(() => OnButtonClick(btn));
			}
		}

		private bool ValidIndex(int index)
		{
			return (index >= 0 && index < _buttons.Count);
		}

		private void OnButtonClick(ButtonBaseController button)
		{
			// IndexOf gives -1 for a button not in the list; SelectButton ignores it, but the
			// delegate below still hears -1.
			var newSelected = _buttons.IndexOf(button);
			SelectButton(newSelected);

			// The delegate is told only when the selection now equals the clicked index or the
			// index is invalid, so a change that ValidateSelection rejects goes unreported. With
			// defaultSelected 0 on a fresh group, SelectButton only re-marks button 0 and returns,
			// and this then reports index 0.
			if (_delegate != null && (_selectedBtn == newSelected || ValidIndex(newSelected) == false))
			{
				_delegate.OnButtonSelected(newSelected, button);
			}
		}

		public void SelectButton(int index)
		{
			// Case for updating the buttons after they got activated/ deactivated.
			if(_selectedBtn == index && _buttons[_selectedBtn].state != ButtonState.SELECTED)
			{
				_buttons[_selectedBtn].SetState(ButtonState.SELECTED);
				return;
			}
			else if(ValidIndex(index) == false || _selectedBtn == index)
			{
				return;
			}

			// The delegate is asked only about a real change; the re-mark branch above bypasses
			// it.
			if (_delegate != null && _delegate.ValidateSelection(index, _buttons[index]) == false)
			{
				return;
			}

			//reset current selected button
			if (ValidIndex(_selectedBtn))
			{
				// The previous button is cleared back to ACTIVE before the index moves to the new
				// one.
				_buttons[_selectedBtn].SetState(ButtonState.ACTIVE);
			}
			_selectedBtn = index;
			//select new button
			_buttons[_selectedBtn].SetState(ButtonState.SELECTED);
		}

		/// <summary>
		/// index must lie within the list; being a simulated click, it goes through the same veto
		/// and notification.
		/// </summary>
		public void ClickButton(int index)
		{
			OnButtonClick(_buttons[index]);
		}

		/// <summary>
		/// Reapplies SELECTED or ACTIVE to every button from _selectedBtn without asking the
		/// delegate.
		/// </summary>
		public void ResetStates() 
		{
		 for(int i= 0;i<_buttons.Count;i++)
		{
			if(i == _selectedBtn)
			{
				_buttons[i].SetState(ButtonState.SELECTED);
			}
			else
			{
				_buttons[i].SetState(ButtonState.ACTIVE);
			}
		}
		}
	}
}
