/*
 * Validates text against a Config of length bounds and a regex, tinting the validated label and
 * showing a localized warning. Init must run first, since it compiles the configured pattern or a
 * default one. OnValueChanged validates and stores the result for IsValid, while OverrideValid
 * lets a caller impose a result from elsewhere.
 */
using System.Text.RegularExpressions;
using UnityEngine;

namespace Hail.UI
{
	public class TextValidationController : MonoBehaviour
	{

		public class Config
		{
			public string RegexPattern;
			public int MinCharacters;
			/// <summary>
			/// By default the minimum is 0 and the maximum 500 characters, both inclusive.
			/// </summary>
			public int MaxCharacters = 500;
			public string EmptyFieldMessageID = "ID_GLOBAL_WARNING_EMPTY_FIELD";
		}

		public TextController TextToValidate;

		public TMPro.TextMeshProUGUI WarningText;

		public Color DefaultTextColor;
		public Color InvalidTextColor;

		/// <summary>
		/// Anchored only at the start, and IsMatch searches, so any text that begins with a letter
		/// or digit passes, e.g. ab-c.
		/// </summary>
		private const string DEFAULT_REGEX_PATTERN = "^[a-zA-Z0-9]+";

		private Config _config;
		private bool _isValid;

		private Regex _validationRegex;

		public void Init(Config feedbackConfig)
		{
			_config = feedbackConfig;

			if (IsValidRegex(_config.RegexPattern))
			{
				_validationRegex = new Regex(_config.RegexPattern);
			}
			else
			{
				_validationRegex = new Regex(DEFAULT_REGEX_PATTERN);
			}
		}

		public void OverrideValid(bool valid)
		{
			_isValid = valid;

			if (valid)
			{
				ShowWarning(false, string.Empty);
			}
			else
			{
				ShowWarning(true, LocalizationManager.Instance.Localize("ID_17_USERNAME_INVALID_TEXT"));
			}

			ColorFeedback(valid);
		}

		public void OnValueChanged(string text)
		{
			_isValid = Validate(text);

			ColorFeedback(_isValid);
		}

		public bool IsValid()
		{
			return _isValid;
		}

		bool Validate(string text)
		{
			// Without a target label the result is false and the warning is left unchanged.
			if (TextToValidate == null)
			{
				return false;
			}

			if (string.IsNullOrEmpty(text))
			{
				ShowWarning(true, LocalizationManager.Instance.Localize(_config.EmptyFieldMessageID));
				return false;
			}

			// Check length \\
			if (text.Length < _config.MinCharacters || text.Length > _config.MaxCharacters)
			{
				// The localized string receives MinCharacters then MaxCharacters as format
				// arguments 0 and 1.
				ShowWarning(true, string.Format(LocalizationManager.Instance.Localize("ID_17_NAME_WARNING_LENGTH"),
					_config.MinCharacters, _config.MaxCharacters));
				return false;
			}

			// Check Charactesr // 
			if (_validationRegex != null && !_validationRegex.IsMatch(text))
			{
				ShowWarning(true, LocalizationManager.Instance.Localize("ID_17_NAME_WARNING_INVALID_CHARACTERS"));
				return false;
			}

			ShowWarning(false, string.Empty);

			return true;
		}


		private void ColorFeedback(bool valid)
		{
			if (valid)
			{
				if (TextToValidate != null)
					TextToValidate.color = DefaultTextColor;
			}
			else
			{
				if (TextToValidate != null)
					TextToValidate.color = InvalidTextColor;
			}
		}

		private void ShowWarning(bool show, string text)
		{
			if (WarningText != null)
			{
				WarningText.text = text;

				this.WarningText.gameObject.SetActive(show);
			}
		}

		private static bool IsValidRegex(string pattern)
		{
			if (string.IsNullOrEmpty(pattern))
			{
				return false;
			}

			try
			{
				// Matching an empty string makes Regex parse the pattern, which throws
				// ArgumentException if the pattern is malformed.
				Regex.Match(string.Empty, pattern);
			}
			catch (System.ArgumentException)
			{
				return false;
			}

			return true;
		}
	}
}
