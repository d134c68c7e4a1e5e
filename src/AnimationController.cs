using UnityEngine;

/// <summary>
/// Plays a fighter's animation groups and tells the battle when one is over. Block, Fall, Dazed and
/// Faint hold their last pose, so they only end when another group replaces them.
/// </summary>
[System.Serializable]
public class AnimationController : MonoBehaviour
{
	[System.NonSerialized]
	public AnimGroup CurrentAnim;
	[System.NonSerialized]
	public bool isAnimating;
	[System.NonSerialized]
	public bool isDone;
	
	/// <summary>
	/// A fighter stays busy with its part of a slot until Reset, so the battle plays each part once.
	/// A tell is only a hint while moves are chosen, and frees the fighter when it ends.
	/// </summary>
	public virtual void Update()
	{
		if (isAnimating && !isDone && !animation.isPlaying)
		{
			if (CurrentAnim == AnimGroup.TellAttack || CurrentAnim == AnimGroup.TellBlock || CurrentAnim == AnimGroup.TellBreak)
				isAnimating = false;
			else
				isDone = true;
		}
	}
	
	public virtual void PlayGroup(AnimGroup group)
	{
		CurrentAnim = group;
		isAnimating = true;
		isDone = false;
		animation.Play(group.ToString());
	}
	
	public virtual void Reset()
	{
		isAnimating = false;
		isDone = false;
	}
}
