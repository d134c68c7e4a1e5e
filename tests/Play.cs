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
		Game.Mode = GameModes.Arcade;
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

	/// <summary>Quits and boots again on the same save.</summary>
	protected static void Restart()
	{
		StandIn.SendApplicationQuit();
		Scenes.Boot();
	}
}
