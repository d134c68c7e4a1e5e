/*
 * Loads saved stats into each inspector-defined character sheet at startup and indexes the sheets
 * by name in the static CharList. A sheet with no saved record first gets one built from its base
 * stats. Start then fills any empty player slot: player one gets the first sheet, and player two
 * gets a sheet generated from slot 9.
 */
using UnityEngine;
using System.Collections.Generic;

[System.Serializable]
public class Character : MonoBehaviour
{
	[System.NonSerialized]
	public static Character Manager;

	/// <summary>
	/// GetCharacter and GenerateCharacter hand out these same instances, so any change to them is
	/// seen wherever they are held.
	/// </summary>
	public CharacterSheet[] Characters;
    
	[System.NonSerialized]
	public static Dictionary<string, CharacterSheet> CharList = new Dictionary<string, CharacterSheet>();

	public virtual void Awake()
	{
		DontDestroyOnLoad(this);
		
		float[] Values = null;
		// When two sheets share a Name, CharList keeps the later one, because the indexer replaces
		// the earlier entry.
		foreach(CharacterSheet item in Characters)
		{ //For each character in the game...
			if(!SecurePrefs.HasKey(item.Name + "CharacterSheet"))
			{	//create a save file for it if it does not already exist
				// A fresh record of ten floats indexed by Stats. Level and arcade level start at
				// 1, experience at 0, and the unlocked flag is stored as 1 or 0.
				Values = new float[10];
				
				//Save the base stats for this character
				Values[(int)Stats.Level] = 1;
				Values[(int)Stats.Health] = item.baseHealth;
				Values[(int)Stats.Attack] = item.baseAttack;
				Values[(int)Stats.Defense] = item.baseDefense;
				Values[(int)Stats.Throw] = item.baseThrow;
				Values[(int)Stats.AttackExp] = 0;
				Values[(int)Stats.DefenseExp] = 0;
				Values[(int)Stats.ThrowExp] = 0;
				Values[(int)Stats.Unlocked] = item.Unlocked ? 1 : 0;
				Values[(int)Stats.ArcadeLevel] = 1;
				
				//then save them to the registry
				ArrayPrefs.SetFloatArray(item.Name + "CharacterSheet", Values);
			}
			
			Values = ArrayPrefs.GetFloatArray(item.Name + "CharacterSheet");
			item.Level = (int)Values[(int)Stats.Level];
			item.Health = (int)Values[(int)Stats.Health];
			item.Attack = Values[(int)Stats.Attack];
			item.Defense = Values[(int)Stats.Defense];
			item.Throw = Values[(int)Stats.Throw];
			item.AttackExp = Values[(int)Stats.AttackExp];
			item.DefenseExp = Values[(int)Stats.DefenseExp];
			item.ThrowExp = Values[(int)Stats.ThrowExp];
			
			// A sheet unlocked in the inspector stays unlocked, so the stored flag can only
			// unlock.
			if(!item.Unlocked)
				item.Unlocked = Values[(int)Stats.Unlocked] == 1;
			item.ArcadeLevel = (int)Values[(int)Stats.ArcadeLevel];
			
			//Then add them to the CharList library
			CharList[item.Name] = item;
						
		}		
    }
	
	public virtual void OnApplicationQuit()
	{
		Manager = null;
        
        Clear();
	}
    
    public virtual void Start()
    {
        if(Game.Manager.P1 == null)
        {
            Game.Manager.P1 = GetCharacter(0);
            Game.P1Index = 0;
        }
        
        if(Game.Manager.P2 == null)
        {
            // Equal bounds always give level 1, so health becomes baseHealth + hpModifier - 20.
            Game.Manager.P2 = GenerateCharacter(9, 1, 1);
            Game.P2Index = 9;
        }
    }
    
    public virtual CharacterSheet GetCharacter(int iVal)
    {
        return Characters[iVal];
    }
    
    /// <summary>
    /// Changes the stored sheet at iVal in place. Int Random.Range excludes maxLevel. Each base
    /// stat maps onto 0..1 over 0..12, clamped, and scales a pool of Level*6+6 points; for example,
    /// level 1 with baseAttack 6 gives 12 * 0.5 = 6 Attack.
    /// </summary>
    public virtual CharacterSheet GenerateCharacter(int iVal, int minLevel, int maxLevel)
    {
        CharacterSheet thisCharacter = Characters[iVal];
        
        thisCharacter.Level = Random.Range(minLevel, maxLevel);
        thisCharacter.Health = thisCharacter.baseHealth + (thisCharacter.Level * thisCharacter.hpModifier - 20);

        float attackMod = Mathf.InverseLerp(0, 12, thisCharacter.baseAttack);
        float defenseMod = Mathf.InverseLerp(0, 12, thisCharacter.baseDefense);
        float throwMod = Mathf.InverseLerp(0, 12, thisCharacter.baseThrow);

        int StatPoints = thisCharacter.Level * 6 + 6;

        thisCharacter.Attack = StatPoints * attackMod;
        thisCharacter.Defense = StatPoints * defenseMod;
        thisCharacter.Throw = StatPoints * throwMod;

        thisCharacter.Foresight = 0;
        thisCharacter.ReviveHealth = 0;
        thisCharacter.Pregen = true;

        return thisCharacter;
    }
    
    public virtual void Clear()
    {
        System.Array.Clear(Characters, 0, Characters.Length);
    }
    
    public virtual void Main()
    {
        Manager = (Character)FindObjectOfType(typeof(Character));
        
        if (Manager == null)
        {
			Debug.Log("Could not locate the Character Manager.");
		}
    }
}
