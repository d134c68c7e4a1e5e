/*
 * Main stores the Audio object as Manager for the static PlaySound, which sets the one
 * AudioSource's clip and loop flag before playing, so each call replaces the sound before it.
 */
using UnityEngine;

/// <summary>
/// Plays sounds on the persistent Audio object's AudioSource.
/// </summary>
[System.Serializable]
public class Audio : MonoBehaviour
{
	[System.NonSerialized]
	public static Audio Manager;
	
	public virtual void Awake()
	{
		DontDestroyOnLoad(this);
	}
	
	public static void PlaySound(AudioClip clip, bool loop)
	{
		AudioSource source = (AudioSource)Manager.GetComponent(typeof(AudioSource));
		source.clip = clip;
		source.loop = loop;
		source.Play();
	}
	
	public virtual void Main()
	{
		Manager = (Audio)FindObjectOfType(typeof(Audio));
		
		if (Manager == null)
		{
			Debug.Log("Could not locate the Audio Manager.");
		}
	}
}
