/// <summary>
/// Would set up the keys of the encrypted player prefs; EncryptedPlayerPrefs keeps its values
/// through PlayerPrefs here and no cipher is written, so there is nothing to set up.
/// </summary>
public static class KeyManager
{
	public static void Initialize()
	{
	}
}
