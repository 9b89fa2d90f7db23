using System;
using System.Globalization;
using UnityEngine;
using BELNEZA.Client;

/// <summary>
/// The player's language, chosen at start, and the download of its texts after login.
/// </summary>
public partial class LocalizationManager
{
	/// <summary>The languages the game is translated to, by their file suffix.</summary>
	public static readonly string[] language_abbr = { "en" };

	/// <summary>The debug choice, else the device's language when translated, else English.</summary>
	public static string Locale { get; private set; } = "en";

	public void Initialize()
	{
		string device = "en";
		foreach (CultureInfo culture in CultureInfo.GetCultures(CultureTypes.NeutralCultures)) {
			if (culture.EnglishName == Application.systemLanguage.ToString()) {
				device = culture.TwoLetterISOLanguageName;
			}
		}
		string wanted = string.IsNullOrEmpty(Setup.DebugLocale) ? device : Setup.DebugLocale;
		Locale = Array.IndexOf(language_abbr, wanted) >= 0 ? wanted : "en";
	}

	/// <summary>Downloads the texts of the player's language into the game data.</summary>
	public void LoadLanguage(Action callback)
	{
		ClientManager.Instance.DownloadLocalization(Locale, callback);
	}

	/// <summary>The two-letter country of the device's region settings.</summary>
	public string GetCountryCode()
	{
		try {
			return new RegionInfo(CultureInfo.CurrentCulture.Name).TwoLetterISORegionName;
		} catch (ArgumentException) {
			return "US";
		}
	}
}
