/*
 * Holds a character's names, designer-set base stats, and the hidden runtime stats that are
 * derived from them or loaded from storage. GenerateCharacter builds an independent copy at a
 * rolled level and leaves this template unchanged.
 */
using UnityEngine;

[System.Serializable]
public class CharacterSheet{
    
    public string Name;
    public string AltName;
    
    [HideInInspector]
    public int Level;
    [HideInInspector]
    public int Health;
    [HideInInspector]
    public float Attack;
    [HideInInspector]
    public float Defense;
    [HideInInspector]
    public float Throw;
    [HideInInspector]
    public int Special;

    public int baseHealth;
    public float baseAttack;
    public float baseDefense;
    public float baseThrow;
    public float Speed;
    public float Luck;

    public int hpModifier;
    public CharacterType Type;
	
	public bool useWideCam;
	
	[HideInInspector]
	public float AttackExp;
	[HideInInspector]
	public float DefenseExp;
	[HideInInspector]
	public float ThrowExp;
	public bool Unlocked;
	
	[HideInInspector]
	public bool Pregen;
	
	[HideInInspector]
	public int Foresight;
    [HideInInspector]
    public int ReviveHealth;
    [HideInInspector]
    public int ArcadeLevel;
    
    /// <summary>
    /// A sheet built here starts at level 1 rather than 0.
    /// </summary>
    public CharacterSheet()
    {
        Level = 1;
        ArcadeLevel = 1;
    }
    
    /// <summary>
    /// Copies the names, base stats, speed, luck, type and arcade level. Uncopied fields such as
    /// Unlocked, useWideCam, Special and the experience values keep their defaults. For example,
    /// level 3 with baseHealth 100 and hpModifier 10 gives 100 + 30 - 20 = 110 health, and 24
    /// points with baseDefense 3 (0.25) give Defense 6.
    /// </summary>
    public virtual CharacterSheet GenerateCharacter(int minLevel, int maxLevel)
    {
        CharacterSheet CS = new CharacterSheet();
        CS.Name = this.Name;
        CS.AltName = this.AltName;

        CS.Level = Random.Range(minLevel, maxLevel);

        CS.baseHealth = this.baseHealth;
        CS.baseAttack = this.baseAttack;
        CS.baseDefense = this.baseDefense;
        CS.baseThrow = this.baseThrow;

        CS.hpModifier = this.hpModifier;
        CS.Health = this.baseHealth + (CS.Level * this.hpModifier - 20);

        float attackMod = Mathf.InverseLerp(0, 12, this.baseAttack);
        float defenseMod = Mathf.InverseLerp(0, 12, this.baseDefense);
        float throwMod = Mathf.InverseLerp(0, 12, this.baseThrow);

        int StatPoints = CS.Level * 6 + 6;

        CS.Attack = StatPoints * attackMod;
        CS.Defense = StatPoints * defenseMod;
        CS.Throw = StatPoints * throwMod;

        CS.Speed = this.Speed;
        CS.Luck = this.Luck;
        CS.Type = this.Type;

        CS.Foresight = 0;
        CS.ReviveHealth = 0;
        CS.ArcadeLevel = this.ArcadeLevel;
		
		CS.Pregen = true;

        return CS;
    }
}
