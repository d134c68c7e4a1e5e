using UnityEngine;

/// <summary>
/// Takes the hits of the fighter tagged hitTag: the battle applies the slot's damage, then this
/// fighter flinches.
/// </summary>
[System.Serializable]
public class HitReaction : MonoBehaviour
{
	public string hitTag;
	
	public virtual void OnHit(string attackerTag)
	{
		if (attackerTag != hitTag)
			return;
		
		BattleController.Manager.ApplyDamage();
		
		AnimationController animator = (AnimationController)GetComponent(typeof(AnimationController));
		animator.PlayGroup(animator.CurrentAnim == AnimGroup.Block ? AnimGroup.BlockFlinch : AnimGroup.FallFlinch);
	}
}
