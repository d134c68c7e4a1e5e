using UnityEngine;

/// <summary>
/// The colour ramp a fighter is shaded with; the second player's fighter takes the alternate one, so
/// a mirror match shows two colours.
/// </summary>
[System.Serializable]
public class RampSwitch : MonoBehaviour
{
	public string Ramp = "Ramp";
	public string AlternateRamp = "Ramp Alt";
	
	public virtual void SetRamp()
	{
		Ramp = AlternateRamp;
	}
}
