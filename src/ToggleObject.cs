using UnityEngine;

/// <summary>
/// A fighter's hit objects (fists, feet, weapon). They carry the fighter's hit tag and are on only
/// for the moment an attack lands.
/// </summary>
[System.Serializable]
public class ToggleObject : MonoBehaviour
{
	public GameObject[] HitObjects;
	private string HitTag;
	
	public virtual void SetHitTag(string tag)
	{
		HitTag = tag;
		foreach (GameObject hitObject in HitObjects)
			hitObject.tag = tag;
	}
	
	public virtual void Disable()
	{
		foreach (GameObject hitObject in HitObjects)
			hitObject.active = false;
	}
	
	/// <summary>
	/// The hit event of an attack, throw or special clip.
	/// </summary>
	public virtual void OnAttackHit()
	{
		foreach (GameObject hitObject in HitObjects)
			hitObject.active = true;
		
		// Collisions are not simulated, so the hit goes straight to the fighter that takes hits
		// of this tag.
		foreach (HitReaction target in FindObjectsOfType(typeof(HitReaction)))
			target.OnHit(HitTag);
		
		Disable();
	}
}
