/*
 * Wraps an InputField with one end-edit callback and one value-changed callback; registering again
 * replaces the previous one. GetCurrentText returns a cached copy that only ValueHasChanged and
 * ClearText update, so a SetCurrentText write shows there only after ValueHasChanged runs.
 */
using BELNEZA.Keystone;
using UnityEngine;
using UnityEngine.UI;

namespace BELNEZA.Keystone.UI
{
	public class TextInputController : MonoBehaviour
	{
		[SerializeField]
		private InputField _InputField;

		private string _currentText;
		private System.Action _onEndEdit;
		private System.Action _onValueChanged;

		public string GetCurrentText()
		{
			return _currentText;
		}

		public void SetCurrentText(string value)
		{
			if (_InputField != null)
			{
				_InputField.text = value;
			}
		}

		public void ValueHasChanged()
		{
			_currentText = _InputField.text;
			if (_onValueChanged != null)
			{
				_onValueChanged();
			}
		}

		public void OnEndEditText()
		{
			// Canceled edits do not fire the end-edit callback and leave the cached text as it is.
			if (_InputField.wasCanceled)
			{
				return;
			}

			if (_onEndEdit != null)
			{
				_onEndEdit();
			}
		}

		public void FocusOnInputField()
		{
			_InputField.ActivateInputField();
		}

		public void RegisterOnEndEdit(System.Action onEndEdit)
		{
			_onEndEdit = onEndEdit;
		}

		public void RegisterOnValueChanged(System.Action onValueChanged)
		{
			_onValueChanged = onValueChanged;
		}

		public void SetMaxText(int max)
		{
			_InputField.characterLimit = max;
		}
        
        public void ClearText()
        {
            
            _currentText    = string.Empty;
            _InputField.text = string.Empty;
        }
	}
}
