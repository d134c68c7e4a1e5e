using UnityEngine;

/// <summary>
/// Unity stores serialized enum fields as their integer values, so inserting or reordering members
/// in any enum here changes what existing scenes and prefabs point to; append new members at the
/// end.
/// </summary>
[System.Serializable]
public enum States
{
	Loading,
	Title,
	Play,
	Dialogue
}

[System.Serializable]
public enum Stats
{
	Health,
	Attack,
	Defense,
	Throw,
	AttackExp,
	DefenseExp,
	ThrowExp,
	Level,
	Unlocked,
	ArcadeLevel,
	Special,
	Foresight,
	ReviveHealth
}

[System.Serializable]
public enum TitleStates
{
    Main,
    Options
}

[System.Serializable]
public enum PlayStates
{
    TownMap,
    Select,
    Battle,
    WorldMap
}

[System.Serializable]
public enum Trigger
{
	OnClick,
	OnMouseOver,
	OnMouseOut,
	OnPress,
	OnRelease
}

[System.Serializable]
public enum Tutorial
{
	Start,
	EnemyBlock,
	EnemyAttack,
	EnemyRandom,
	End
}

[System.Serializable]
public enum PlayerSides
{
    P1,
    P2
}

[System.Serializable]
public enum MapStates
{
	/// <summary>
	/// WorldMap takes 0, so each MissionN has the underlying value N, for example Mission14 is 14.
	/// </summary>
	WorldMap,
	Mission1,
	Mission2,
	Mission3,
	Mission4,
	Mission5,
	Mission6,
	Mission7,
	Mission8,
	Mission9,
	Mission10,
	Mission11,
	Mission12,
	Mission13,
	Mission14
}

[System.Serializable]
public enum NodeEndActions
{
	DialogueState,
	MapState,
	Level,
	UnlockNode,
	UnlockNext,
	EndMission
}

[System.Serializable]
public enum SurvivalNodeEndActions
{
	UnlockNode,
	UnlockReward
}

[System.Serializable]
public enum SurvivalNodeTypes
{
	Enemy,
	Reward
}

[System.Serializable]
public enum NodeType
{
	Enemy,
	Item
}

/// <summary>
/// A move in one of a round's three slots. None marks an empty slot; the AI draws each family as a
/// run of three values (1-3 attacks, 4-6 defends, 7-9 breaks).
/// </summary>
[System.Serializable]
public enum ActionTypes
{
	None,
	Attack,
	FastAttack,
	ChargeAttack,
	Defend,
	Taunt,
	Counter,
	Break,
	DamageBreak,
	HealthBreak,
	Special
}

/// <summary>
/// Who acts in a slot and how, as GenerateActionState resolves it. None means no reply step.
/// </summary>
[System.Serializable]
public enum ActionStates
{
	None,
	P1Attack,
	P1FastAttack,
	P1ChargeAttack,
	P1Defend,
	P1Counter,
	P1DefendSpecial,
	P1Throw,
	P1Special,
	P1Taunt,
	P2Attack,
	P2FastAttack,
	P2ChargeAttack,
	P2Defend,
	P2Counter,
	P2DefendSpecial,
	P2Throw,
	P2Special,
	P2Taunt,
	Skip
}

[System.Serializable]
public enum BattleStates
{
	None,
	Start,
	Select,
	Action,
	Counter,
	Bonus,
	BonusChance,
	Revive,
	EndTurn,
	End
}

/// <summary>
/// A fighter's animation groups, each played as the clip of the same name. The battle casts 1-3
/// plus one to Attack1-Attack3, so those stay at 2-4.
/// </summary>
[System.Serializable]
public enum AnimGroup
{
	Idle,
	Block,
	Attack1,
	Attack2,
	Attack3,
	BlockFlinch,
	BlockToIdle,
	Charge,
	Dazed,
	Faint,
	Fall,
	FallFlinch,
	StandUp,
	Special,
	Throw,
	TellAttack,
	TellBlock,
	TellBreak
}

[System.Serializable]
public enum CharacterType
{
	Power,
	Defense,
	Speed
}

[System.Serializable]
public enum Advantage
{
	Normal,
	Good,
	Bad
}

[System.Serializable]
public enum GameModes
{
	Arcade,
	Story,
	Survival,
	Multiplayer
}

/// <summary>
/// Indexes DialogueManager.Dialogues, so each state needs a dialogue name there.
/// </summary>
[System.Serializable]
public enum DialogueStates
{
	Intro,
	Chapter1,
	Chapter2,
	Finale
}
