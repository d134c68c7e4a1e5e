/*
 * Plays whole battles and checks their outcomes: the win and loss texts, the saved character
 * sheets, unlocks and coins, camera hand-offs, bonus chances and specials, pausing, survival
 * nodes, and multiplayer remote moves and endings. Battle() returns the controller, and a round is
 * usually set up with Round and then Attacks, after which the tests wait on the battle state, the
 * round number or the result. Health or special values are often set just before a round to force
 * a quick win, loss or special. Saved data is read back through ArrayPrefs, SecurePrefs and
 * PlayerPrefs, and Restart is followed by checks that the same values reload.
 */
using UnityEngine;
using Xunit;

public class BattleTests : Play
{
	static void Attacks()
	{
		// Three OnAttack and OnNormalAttack pairs, one for each of the round's three actions.
		Type("ActionParent OnAttack", "ActionParent OnNormalAttack", "ActionParent OnAttack", "ActionParent OnNormalAttack", "ActionParent OnAttack", "ActionParent OnNormalAttack");
	}

	[Fact]
	public void ArcadeWinFromTheStartSavesExperienceLevelsUnlocksAndCoins()
	{
		BattleController battle = Battle();
		// A fresh arcade battle starts at 30 and 38 HP with the turn counter at "01".
		Assert.Equal(new[] { "HP: 30", "HP: 38", "01" }, new[] { Text("P1HP"), Text("P2HP"), Text("TurnCounter") });
		// Lowering the enemy to 6 health lets one round of breaks finish it.
		Game.Manager.P2Health = 6;
		Round(Three(ActionTypes.Break));
		Attacks();
		WaitForResult();

		Assert.Equal("You Win!", Text("BattleText"));
		Assert.Equal("HP: 0", Text("P2HP"));
		Assert.Equal(new float[] { 30, 5, 5, 6, 0.5f, 0, 0, 1, 1, 1 }, ArrayPrefs.GetFloatArray("Fighter0CharacterSheet"));
		float[] beaten = ArrayPrefs.GetFloatArray("Fighter9CharacterSheet");
		// The beaten enemy's sheet now has Unlocked 1 and ArcadeLevel 2.
		Assert.Equal(new float[] { 1, 2 }, new[] { beaten[(int)Stats.Unlocked], beaten[(int)Stats.ArcadeLevel] });
		Assert.True(Game.BattleArena.Unlocked);
		// The win adds 10 coins, kept both in Game.Coins and in SecurePrefs, and counts one
		// completed battle.
		Assert.Equal(new[] { 10, 10, 1 }, new[] { Game.Coins, SecurePrefs.GetInt("Coins"), PlayerPrefs.GetInt("BattlesCompleted") });

		// After Restart, character 9 is still unlocked at arcade level 2, so the values were
		// reloaded from the saved sheet.
		Restart();
		Assert.True(Character.Manager.Characters[9].Unlocked);
		Assert.Equal(2, Character.Manager.Characters[9].ArcadeLevel);
		Assert.Empty(StandIn.Errors);
	}

	[Fact]
	public void BoughtFightersStayUnlockedAfterTheyWinOrAreBeaten()
	{
		Game.Coins = 100;
		// With 100 coins, fighters 5 and 6 are bought from the alien list before the arcade run.
		Type("HeroTime LoadLevel 10", "BenHome HomeToAlienList", "AlienList OnItemSelect 0", "AlienList OnCharacterSelect 5", "AlienList OnBuyCharacter", "AlienList OnCharacterSelect 6", "AlienList OnBuyCharacter");
		Type("HeroTime LoadLevel 2", "EnemySelector OnEnemySelect 6", "LevelSelector OnLevelSelect 1", "CharacterSelector OnSelect 5");
		Battle();
		Game.Manager.P2Health = 1;
		Round(Three(ActionTypes.Break));
		Attacks();
		WaitForResult();
		Restart();

		// Both bought fighters keep Unlocked 1, the winner 5 and the beaten enemy 6 alike.
		Assert.Equal(new float[] { 1, 1 }, new[] { ArrayPrefs.GetFloatArray("Fighter5CharacterSheet")[(int)Stats.Unlocked], ArrayPrefs.GetFloatArray("Fighter6CharacterSheet")[(int)Stats.Unlocked] });
		Assert.True(Character.Manager.Characters[5].Unlocked && Character.Manager.Characters[6].Unlocked);
		Assert.Equal(2, Character.Manager.Characters[6].ArcadeLevel);
	}

	[Fact]
	public void ALossShowsYouLoseAndUnlocksNothing()
	{
		Battle();
		// At 1 health against fast attacks player one loses, so no win flag, arena unlock or enemy
		// unlock is saved.
		Game.Manager.P1Health = 1;
		Round(Three(ActionTypes.FastAttack));
		Attacks();
		WaitForResult();

		Assert.Equal("You Lose", Text("BattleText"));
		Assert.False(BattleController.HasWon);
		Assert.False(Game.BattleArena.Unlocked);
		Assert.Equal(0, ArrayPrefs.GetFloatArray("Fighter9CharacterSheet")[(int)Stats.Unlocked]);
	}

	[Fact]
	public void CamerasFollowTheIntermissionAndTheActionsThenReturnToMain()
	{
		Battle();
		// The intro hands the camera from main to P1Intro and then P2Intro, about three seconds
		// apart, and back to main.
		Type("wait 0.1");
		Assert.Same(Camera.main, CameraController.ActiveCamera);
		Type("wait 3");
		Assert.Equal("P1Intro", CameraController.ActiveCamera.name);
		Type("wait 3");
		Assert.Equal("P2Intro", CameraController.ActiveCamera.name);
		Type("wait 3");
		Assert.Same(Camera.main, CameraController.ActiveCamera);

		Round(new[] { ActionTypes.Break, ActionTypes.Attack, ActionTypes.FastAttack });
		Type("ActionParent OnNormalAttack", "ActionParent OnBlock", "ActionParent OnNormalAttack");
		// Each action slot shows its attack camera while ActionStateIndex names that slot, and a
		// blocked slot stays on the main camera.
		WaitFor(() => CameraController.ActiveCamera.name == "P1Attack1Cam");
		Assert.Equal(0, BattleController.ActionStateIndex);
		WaitFor(() => BattleController.ActionStateIndex == 1 && CameraController.ActiveCamera == Camera.main);
		WaitFor(() => CameraController.ActiveCamera.name == "P2Attack2Cam");
		Assert.Equal(2, BattleController.ActionStateIndex);
		WaitForRound(2);
		Assert.Same(Camera.main, CameraController.ActiveCamera);
		Assert.True(Camera.main.enabled);
	}

	[Fact]
	public void ThreeGoodHitsOpenABonusChanceThatATapTakes()
	{
		BattleController battle = Battle();
		// Both the sheet health and the current health are raised, so the enemy survives every
		// bonus hit.
		Game.Manager.P2.Health = 100;
		Game.Manager.P2Health = 100;
		Round(Three(ActionTypes.Break));
		// Before a chance opens the screen takes no tap, and the picks go on.
		Type("BtnScreen OnScreenTap");
		Assert.Equal(BattleStates.Select, battle.BattleState);
		Attacks();
		WaitFor(() => battle.BattleState == BattleStates.BonusChance);
		Assert.Equal(new[] { "Bonus Attack!", "Tap the screen!" }, new[] { Text("BattleText"), Text("SmallText") });
		float before = Game.Manager.P2Health;
		Type("BtnScreen OnScreenTap");
		WaitForRound(2);
		Assert.True(Game.Manager.P2Health < before);

		Round(Three(ActionTypes.Break));
		Attacks();
		WaitFor(() => battle.BattleState == BattleStates.BonusChance);
		// An untapped chance leaves P2Health unchanged and P2Special at 1, and a tap after the
		// round has passed is ignored.
		before = Game.Manager.P2Health;
		WaitForRound(3);
		Assert.Equal(before, Game.Manager.P2Health);
		Assert.Equal(1, Game.Manager.P2Special);
		Type("BtnScreen OnScreenTap");
		Assert.Equal(BattleStates.Select, battle.BattleState);
	}

	[Fact]
	public void AFullSpecialBarOpensTheSpecialWhichHitsForFourTimesDefense()
	{
		BattleController battle = Battle();
		Assert.False(GameObject.Find("SpecialButton"));
		// Three special points bring up the button, and pressing it fills all three of P1's
		// actions with Special.
		Game.Manager.P1Special = 3;
		Type("wait 0.1", "SpecialButton OnSpecial");
		Assert.Equal(new[] { ActionTypes.Special, ActionTypes.Special, ActionTypes.Special }, BattleController.P1Action);
		WaitForRound(2);

		Assert.Equal(0, Game.Manager.P1Special);
		// The enemy started at 38, so the special round took at least 20 health and used up the
		// special bar.
		Assert.True(Game.Manager.P2Health <= 38 - 20);
	}

	[Fact]
	public void PauseResumeAndRegainedFocusPause()
	{
		BattleController battle = Battle();
		Type("BtnPause OnPause");
		Assert.True(GameObject.Find("pauseMenu") && !GameObject.Find("lifeBars"));
		Type("pauseMenu OnResume");
		Assert.True(GameObject.Find("lifeBars") && !GameObject.Find("pauseMenu"));

		// Regaining focus pauses the battle and opens the pause menu.
		StandIn.SendApplicationFocus(true);
		Assert.True(battle.isPausing && GameObject.Find("pauseMenu"));
		Type("pauseMenu OnResume");
		Assert.False(battle.isPausing);
	}

	[Fact]
	public void SurvivalCarriesHealthThroughANodeAndGivesItsResultsAfterTheLast()
	{
		Game.Mode = GameModes.Survival;
		Battle();
		Assert.Equal("1/2", Text("SurvivalLabel"));
		Game.Manager.P1Health = 20;
		Game.Manager.P2Health = 1;
		Round(Three(ActionTypes.Break));
		Attacks();
		// Winning the first fight moves node progress to 2.
		WaitFor(() => Survival.CurrentNodeProgress == 2);

		BattleController second = Battle();
		Assert.Equal("2/2", Text("SurvivalLabel"));
		// P1's 20 health carries into the second fight, and no coins are paid until the node ends.
		Assert.Equal(20, Game.Manager.P1Health);
		Assert.Equal(0, Game.Coins);
		Game.Manager.P2Health = 1;
		Round(Three(ActionTypes.Break));
		Attacks();
		WaitForResult();

		Assert.True(Survival.Manager.Nodes[0].Finished && Survival.Manager.Nodes[1].Unlocked);
		// After the last fight the node is finished, the next one unlocked, progress reset to 1
		// and 20 coins saved.
		Assert.Equal(1, Survival.CurrentNodeProgress);
		Assert.Equal(20, SecurePrefs.GetInt("Coins"));
	}

	[Fact]
	public void MultiplayerTakesRemoteMovesCountsDownAndEndsRemotely()
	{
		Game.Mode = GameModes.Multiplayer;
		Game.isConnected = true;
		BattleController battle = Battle();
		RemoteRound();
		WaitForRound(2);
		Assert.True(Game.Manager.P1Health < 30 && Game.Manager.P2Health < 38);

		// After twelve seconds without input, P1's first action has been filled in.
		Type("wait 12");
		Assert.NotEqual(ActionTypes.None, BattleController.P1Action[0]);
		RemoteRound();
		WhileASlotPlays(battle);
		// A remote end during an action slot still ends the match with "Match Over".
		Type("BattleController OnRemoteEnd");
		WaitForResult();
		Assert.Equal("Match Over", Text("BattleText"));
	}

	[Fact]
	public void MultiplayerAnnouncesTheFirstRoundOnceBothSidesAreReady()
	{
		Game.Mode = GameModes.Multiplayer;
		Game.isConnected = true;
		// "Round 1" is shown only between 0.5 and 1.5 seconds after the enemy reports ready.
		Type("HeroTime LoadLevel 3", "BattleController OnEnemyReady", "wait 0.5");
		Assert.NotEqual("Round 1", Text("BattleText"));
		Type("wait 1");
		Assert.Equal("Round 1", Text("BattleText"));
	}

	/// <summary>The remote player's three fast attacks, then player one's three attacks.</summary>
	static void RemoteRound()
	{
		Type("BattleController OnEnemyFastAttack", "BattleController OnEnemyFastAttack", "BattleController OnEnemyFastAttack");
		Attacks();
	}

	/// <summary>
	/// Blocks until an action is playing under one of the attack cameras.
	/// </summary>
	static void WhileASlotPlays(BattleController battle)
	{
		WaitFor(() => battle.BattleState == BattleStates.Action && CameraController.ActiveCamera.name.Contains("Attack"));
	}

	[Fact]
	public void MultiplayerEndsWhenTheConnectionIsLost()
	{
		Game.Mode = GameModes.Multiplayer;
		Game.isConnected = true;
		BattleController battle = Battle();
		RemoteRound();
		WhileASlotPlays(battle);
		// Losing the connection during an action ends the battle in the End state.
		Game.isConnected = false;
		WaitForResult();

		Assert.Equal(BattleStates.End, battle.BattleState);
		Assert.Equal("Match Over", Text("BattleText"));
	}
}
