// The start: boots the game as the engine did, then takes typed lines until input ends.
// An optional argument picks the game mode, which no screen of the game chooses: Arcade (the
// default), Story (mission 0, node 0), Survival (node 0) or Multiplayer (connected).
using System;
using UnityEngine;

public static class Program
{
	public static void Main(string[] args)
	{
		Scenes.Boot();
		if (args.Length > 0)
		{
			Game.Mode = (GameModes)Enum.Parse(typeof(GameModes), args[0], true);
			Campaign.CurrentMissionIndex = 0;
			Campaign.CurrentMission = Campaign.Manager.Missions[0];
			Campaign.CurrentNodeIndex = 0;
			Campaign.CurrentNode = Campaign.CurrentMission.Nodes[0];
			Game.isConnected = Game.Mode == GameModes.Multiplayer;
		}
		string line;
		while ((line = Console.ReadLine()) != null)
			Scenes.Input(line);
		StandIn.SendApplicationQuit();
	}
}
