using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test boots the start's scenes on a save file of its own, and deletes it afterwards.
/// </summary>
public abstract class Play : IDisposable
{
	readonly string save = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".txt");

	protected Play()
	{
		Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", save);
		// The game's statics outlive a level, as they did in the engine; a test starts them anew.
		Game.Mode = GameModes.Arcade;
		Game.isConnected = Game.isCameraReady = false;
		Game.AttackExpGain = Game.DefenseExpGain = Game.BreakExpGain = 0;
		Game.BattleArena = new BattleArena();
		Survival.CurrentNodeIndex = 0;
		Survival.CurrentNodeProgress = 1;
		BattleController.battleRandom = new System.Random(100);
		UnityEngine.Random.seed = 7;
		Scenes.Boot();
	}

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("UNITY_PLAYERPREFS", null);
		File.Delete(save);
	}

	/// <summary>Typed lines, as a person plays the start.</summary>
	protected static void Type(params string[] lines)
	{
		foreach (string line in lines) Scenes.Input(line);
	}

	protected static void WaitFor(Func<bool> condition)
	{
		for (int frame = 0; frame < 3000 && !condition(); frame++) StandIn.Step(Scenes.Frame);
		Assert.True(condition());
	}

	/// <summary>Quits and boots again on the same save.</summary>
	protected static void Restart()
	{
		StandIn.SendApplicationQuit();
		Scenes.Boot();
	}

	/// <summary>The battle level, played until the first round's moves are asked for.</summary>
	protected static BattleController Battle()
	{
		Type("HeroTime LoadLevel 3");
		if (Game.Mode == GameModes.Multiplayer) Type("wait 2", "BattleController OnEnemyReady");
		WaitFor(() => BattleController.Manager && BattleController.Manager.BattleState == BattleStates.Select);
		StandIn.Step(Scenes.Frame);
		return BattleController.Manager;
	}

	/// <summary>Sets the enemy's three moves, then taps player one's.</summary>
	protected static void Round(ActionTypes[] enemy, params string[] taps)
	{
		WaitFor(() => BattleController.Manager.BattleState == BattleStates.Select && GameObject.Find("ActionParent"));
		enemy.CopyTo(BattleController.P2Action, 0);
		foreach (string tap in taps) Type("ActionParent " + tap);
	}

	protected static ActionTypes[] Three(ActionTypes move)
	{
		return new[] { move, move, move };
	}

	protected static string Text(string label)
	{
		return ((UILabel)GameObject.Find(label).GetComponent(typeof(UILabel))).text;
	}

	/// <summary>Waits until the turn counter shows that round.</summary>
	protected static void WaitForRound(int round)
	{
		WaitFor(() => Text("TurnCounter") == round.ToString("00"));
	}

	protected static void WaitForResult()
	{
		WaitFor(() => GameObject.Find("characterPanel"));
	}
}
