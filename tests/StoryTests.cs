/*
 * Checks the campaign's save and its node-end actions. Mission and node flags persist through a
 * reboot, and an older, shorter node array still loads. Each node's actions change the story state
 * and the save, and a won story battle marks only the current node finished. AtNode sets each
 * index together with the object it selects, so the two agree.
 */
using UnityEngine;
using Xunit;

public class StoryTests : Play
{
	static void AtNode(int mission, int node)
	{
		Campaign.CurrentMissionIndex = mission;
		Campaign.CurrentMission = Campaign.Manager.Missions[mission];
		Campaign.CurrentNodeIndex = node;
		Campaign.CurrentNode = Campaign.CurrentMission.Nodes[node];
	}

	[Fact]
	public void MissionStatesAreSavedAndLoaded()
	{
		// On a first boot, node 0 of mission 0 is the only unlocked node saved.
		Assert.Equal(new float[] { 1, 0, 0 }, ArrayPrefs.GetFloatArray("Mission0NodesUnlocked"));
		Campaign.Manager.Missions[1].Unlocked = true;
		Campaign.Manager.Missions[1].Nodes[1].Finished = true;
		// Only in-memory fields change here, and Restart carries them into the next boot.
		Restart();

		Assert.True(Campaign.Manager.Missions[1].Unlocked);
		Assert.Equal(new[] { false, true }, new[] { Campaign.Manager.Missions[1].Nodes[0].Finished, Campaign.Manager.Missions[1].Nodes[1].Finished });

		// A save from before a mission gained a node still loads; the new node keeps its default.
		StandIn.SendApplicationQuit();
		// A one-entry array for mission 0's finished nodes loads node 0 and leaves node 1 false.
		// Mission 1's earlier values survive this second quit.
		ArrayPrefs.SetFloatArray("Mission0NodesFinished", new float[] { 1 });
		Scenes.Boot();
		Assert.Equal(new[] { true, false }, new[] { Campaign.Manager.Missions[0].Nodes[0].Finished, Campaign.Manager.Missions[0].Nodes[1].Finished });
		Assert.True(Campaign.Manager.Missions[1].Unlocked && Campaign.Manager.Missions[1].Nodes[1].Finished);
	}

	[Fact]
	public void NodeEndActionsRunInOrderAndSave()
	{
		// The indexed form unlocks node 2 in memory without saving it, since the saved array still
		// reads 1, 0, 0.
		Campaign.ProcessActions(0, 1);
		Assert.True(Campaign.Manager.Missions[0].Nodes[2].Unlocked);
		Assert.Equal(new float[] { 1, 0, 0 }, ArrayPrefs.GetFloatArray("Mission0NodesUnlocked"));

		AtNode(0, 0);
		// The parameterless form runs the current node's actions, and the saved unlock array
		// changes with them.
		Campaign.ProcessActions();
		Assert.Equal(DialogueStates.Chapter1, Game.DialogueState);
		Assert.Equal(new float[] { 1, 1, 1 }, ArrayPrefs.GetFloatArray("Mission0NodesUnlocked"));

		AtNode(0, 2);
		Campaign.ProcessActions();
		Assert.True(ArrayPrefs.GetBool("Mission0Finished") && Campaign.DisplayAd);
		Assert.Equal(new float[] { 1, 0 }, ArrayPrefs.GetFloatArray("Mission1NodesUnlocked"));
		Assert.Equal(MapStates.Mission2, Game.MapState);
		// There is no rating request after the first mission; it appears with the second completed
		// mission below.
		Assert.False(PlayerPrefs.HasKey("RatingRequested"));

		AtNode(1, 1);
		Campaign.ProcessActions();
		Assert.Equal(2, PlayerPrefs.GetInt("MissionsCompleted"));
		Assert.Equal(1, PlayerPrefs.GetInt("RatingRequested"));
		// The Dialogue level is loaded only after this wait step runs.
		Type("wait 0");
		Assert.Equal(Scenes.Dialogue, Application.loadedLevel);
	}

	[Fact]
	public void DialogueLevelOpensTheDialogueOfTheStoryState()
	{
		Game.DialogueState = DialogueStates.Chapter1;
		Type("HeroTime LoadLevel 4");
		Assert.True(GameObject.Find("Chapter1(Clone)"));
		Assert.False(GameObject.Find("Intro(Clone)"));
	}

	[Fact]
	public void StoryWinFinishesTheCurrentNode()
	{
		Game.Mode = GameModes.Story;
		AtNode(0, 1);
		Battle();
		Game.Manager.P2Health = 1;
		// With player two at 1 health, three normal attacks against three Breaks are expected to
		// end the battle in player one's favour.
		Round(Three(ActionTypes.Break), "OnNormalAttack", "OnNormalAttack", "OnNormalAttack");
		WaitForResult();

		Assert.True(BattleController.HasWon);
		Assert.True(Campaign.Manager.Missions[0].Nodes[1].Finished);
		Assert.False(Campaign.Manager.Missions[0].Nodes[0].Finished);
	}
}
