using UnityEngine;

/// <summary>
/// The player's tokens and ids, kept through PlayerPrefs.
/// </summary>
public static class EncryptedPlayerPrefs
{
	public static string GetString(string key)
	{
		return PlayerPrefs.GetString(key);
	}

	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}

	public static void DeleteKey(string key)
	{
		PlayerPrefs.DeleteKey(key);
	}

	public static void Save()
	{
		PlayerPrefs.Save();
	}
}
