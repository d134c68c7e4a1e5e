using UnityEngine;

[System.Serializable]
public class SurvivalNodeEndAction
{
	public SurvivalNodeEndActions Action;
	public int Parameter;
}

/// <summary>
/// A run of EnemyCount fights with health carried from one to the next.
/// </summary>
[System.Serializable]
public class SurvivalNode
{
	public int EnemyCount = 1;
	public SurvivalNodeTypes Type = SurvivalNodeTypes.Enemy;
	public SurvivalNodeEndAction[] EndActions;
	public bool Unlocked = false;
	public bool Finished = false;
}

[System.Serializable]
public class Survival : MonoBehaviour
{
	[System.NonSerialized]
	public static Survival Manager;
	
	[System.NonSerialized]
	public static int CurrentNodeIndex;
	// 1 is the node's first enemy.
	[System.NonSerialized]
	public static int CurrentNodeProgress = 1;
	
	public SurvivalNode[] Nodes;
	
	public virtual void Awake()
	{
		DontDestroyOnLoad(this);
	}
	
	/// <summary>
	/// A random fighter, one level above player one for each enemy already met in the node.
	/// </summary>
	public virtual void AssignEnemy()
	{
		Game.P2Index = Random.Range(0, Character.Manager.Characters.Length);
		int level = Game.Manager.P1.Level + CurrentNodeProgress - 1;
		Game.Manager.P2 = Character.Manager.Characters[Game.P2Index].GenerateCharacter(level, level);
	}
	
	/// <summary>
	/// Finishes the current node and opens the nodes its end actions name, then starts the next run
	/// at its first enemy.
	/// </summary>
	public virtual void ProcessNodeResults()
	{
		SurvivalNode node = Nodes[CurrentNodeIndex];
		node.Finished = true;
		
		// UnlockNode opens an enemy node and UnlockReward a reward node; both name it by index.
		foreach (SurvivalNodeEndAction endAction in node.EndActions)
			Nodes[endAction.Parameter].Unlocked = true;
		
		CurrentNodeProgress = 1;
	}
	
	public virtual void Main()
	{
		Manager = (Survival)FindObjectOfType(typeof(Survival));
		
		if (Manager == null)
		{
			Debug.Log("Could not locate the Survival Manager.");
		}
	}
}
