using UnityEngine;

/// <summary>
/// The game's save calls, kept in PlayerPrefs as they are: no cipher.
/// </summary>
public class SecurePrefs
{
	public static bool HasKey(string key)
	{
		return PlayerPrefs.HasKey(key);
	}
	
	public static void SetInt(string key, int value)
	{
		PlayerPrefs.SetInt(key, value);
	}
	
	public static int GetInt(string key)
	{
		return PlayerPrefs.GetInt(key, 0);
	}
	
	public static void SetString(string key, string value)
	{
		PlayerPrefs.SetString(key, value);
	}
	
	public static string GetString(string key)
	{
		return PlayerPrefs.GetString(key);
	}
}
