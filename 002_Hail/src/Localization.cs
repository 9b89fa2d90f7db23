using UnityEngine;
using UnityEngine.UI;
using TMPro;

/// <summary>
/// A label whose text is the localized text of its id; Refresh sets it again after the language
/// has loaded.
/// </summary>
public class Localization : MonoBehaviour
{
	public string key;

	void Start()
	{
		Refresh();
	}

	public void Refresh()
	{
		if (string.IsNullOrEmpty(key) || LocalizationManager.Instance == null) {
			return;
		}
		string text = LocalizationManager.Instance.Localize(key);
		TMP_Text tmp = GetComponent<TMP_Text>();
		if (tmp != null) {
			tmp.text = text;
			return;
		}
		Text label = GetComponent<Text>();
		if (label != null) {
			label.text = text;
		}
	}
}
