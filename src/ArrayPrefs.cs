using System.Globalization;

/// <summary>
/// Arrays and flags saved through SecurePrefs, so SecurePrefs.HasKey sees them. A missing key reads
/// as an empty array or false.
/// </summary>
public class ArrayPrefs
{
	public static void SetFloatArray(string key, float[] values)
	{
		string[] parts = new string[values.Length];
		for(int i = 0; i < values.Length; i++)
			parts[i] = values[i].ToString("R", CultureInfo.InvariantCulture);
		
		SecurePrefs.SetString(key, string.Join(";", parts));
	}
	
	public static float[] GetFloatArray(string key)
	{
		string saved = SecurePrefs.GetString(key);
		if(saved.Length == 0)
			return new float[0];
		
		string[] parts = saved.Split(';');
		float[] values = new float[parts.Length];
		for(int i = 0; i < parts.Length; i++)
			values[i] = float.Parse(parts[i], CultureInfo.InvariantCulture);
		
		return values;
	}
	
	public static void SetBool(string key, bool value)
	{
		SecurePrefs.SetInt(key, value ? 1 : 0);
	}
	
	public static bool GetBool(string key)
	{
		return SecurePrefs.GetInt(key) == 1;
	}
}
