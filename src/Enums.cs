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
