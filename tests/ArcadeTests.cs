/*
 * Drives the arcade pick flow from the enemy selector through the level and character selectors to
 * the stage selector. Each test loads level 2 and sends scripted steps through the shared Play
 * helpers, then checks UI labels, Game state and the loaded scene. Some tests set Game.Mode or
 * survival progress before loading, so the same steps run under survival and multiplayer rules.
 * The last test feeds remote pick strings to the character selector and checks which ones replace
 * Game.Manager.P2.
 */
using UnityEngine;
using Xunit;

public class ArcadeTests : Play
{
	[Fact]
	public void ArcadeWalksFromEnemyToStageAndBackByEscape()
	{
		Type("HeroTime LoadLevel 2", "EnemySelector OnEnemySelect 4");
		Assert.Equal("Fighter4 Rival", Text("charName"));
		Assert.Equal("Fighter4 Portrait", ((UISprite)GameObject.Find("charPortrait").GetComponent(typeof(UISprite))).spriteName);
		Type("LevelSelector OnLevelSelect 3", "CharacterSelector OnCharacterGo");
		// After Go, P2 holds enemy index 4 at the chosen level 3 and is flagged Pregen.
		Assert.Equal(new object[] { 4, 3, true }, new object[] { Game.P2Index, Game.Manager.P2.Level, Game.Manager.P2.Pregen });
		Assert.True(GameObject.Find("StageSelector"));

		// Each escape steps back one screen: stage to character selector, two more to the enemy
		// selector with the level selector gone, and one more to the menu scene.
		Type("key Escape");
		Assert.True(GameObject.Find("CharacterSelector"));
		Type("key Escape", "key Escape");
		Assert.True(GameObject.Find("EnemySelector") && !GameObject.Find("LevelSelector"));
		Type("key Escape");
		Assert.Equal(Scenes.Menu, Application.loadedLevel);
	}

	[Fact]
	public void CharacterSelectShowsBothFightersAndTakesPicks()
	{
		Type("HeroTime LoadLevel 2", "EnemySelector OnEnemySelect 9", "LevelSelector OnLevelSelect 2");
		// Before any pick P1 shows fighter 0, and the labels wrap "Level" and "Health" in colour
		// markup.
		Assert.Equal(new[] { "Fighter0", "Fighter9 Rival", "[7ba006]Level[-] 2" }, new[] { Text("P1Name"), Text("P2Name"), Text("P2Level") });
		Type("CharacterSelector OnSelect 2");
		Assert.Equal(new[] { "Fighter2", "[7ba006]Health[-] 34", "7" }, new[] { Text("P1Name"), Text("P1Health"), Text("P1Attack") });
		// Assert.Same shows the pick assigns that character instance itself to P1, and the pick
		// also sets the audio clip to the fighter's name.
		Assert.Same(Character.Manager.Characters[2], Game.Manager.P1);
		Assert.Equal("Fighter2", ((AudioSource)Audio.Manager.GetComponent(typeof(AudioSource))).clip.name);

		Type("CharacterSelector OnLocked");
		Assert.True(GameObject.Find("PopupUI"));
		Type("PopupUI OnCancel");
		Assert.False(GameObject.Find("PopupUI"));
		// Unlocking from the popup leaves for the Home scene, while cancelling only closes the
		// popup.
		Type("CharacterSelector OnLocked", "PopupUI OnUnlock");
		Assert.Equal(Scenes.Home, Application.loadedLevel);
	}

	[Fact]
	public void SurvivalPickReassignsTheEnemy()
	{
		Game.Mode = GameModes.Survival;
		Survival.CurrentNodeProgress = 2;
		Type("HeroTime LoadLevel 2", "EnemySelector OnEnemySelect 9", "LevelSelector OnLevelSelect 1", "CharacterSelector OnSelect 1");

		// Under survival the chosen enemy 9 is replaced by another sheet named after the character
		// at P2Index, and its level ends up 2 rather than the selected 1.
		Assert.NotSame(Character.Manager.Characters[9], Game.Manager.P2);
		Assert.Equal(Character.Manager.Characters[Game.P2Index].Name, Game.Manager.P2.Name);
		Assert.Equal(2, Game.Manager.P2.Level);
	}

	[Fact]
	public void MultiplayerPicksWaitForThePingAndStopOnceReady()
	{
		Game.Mode = GameModes.Multiplayer;
		Type("HeroTime LoadLevel 2", "EnemySelector OnEnemySelect 9", "LevelSelector OnLevelSelect 1");
		// In multiplayer the P1 name stays empty until the PingPong step fills it.
		Assert.Equal("", Text("P1Name"));
		Type("CharacterSelector PingPong");
		Assert.Equal("Fighter0", Text("P1Name"));
		// After OnConfirm a later pick is ignored, so P1Index stays 0.
		Type("CharacterSelector OnConfirm", "CharacterSelector OnSelect 1");
		Assert.Equal(0, Game.P1Index);
	}

	[Fact]
	public void RemotePickStringIsTakenWhenWhole()
	{
		Type("HeroTime LoadLevel 2", "EnemySelector OnEnemySelect 9", "LevelSelector OnLevelSelect 1");
		CharacterSheet before = Game.Manager.P2;
		// Each string is rejected and P2 is unchanged: only four fields, a non-numeric level, and
		// last fields of 12 and -1.
		foreach (string dropped in new[] { "3,40,6,6", "x,40,6,6,6,3", "3,40,6,6,6,12", "3,40,6,6,6,-1" })
			Type("CharacterSelector OnEnemySelect " + dropped);
		Assert.Same(before, Game.Manager.P2);
		((CharacterSelectController)GameObject.Find("CharacterSelector").GetComponent(typeof(CharacterSelectController))).OnEnemySelect(null);
		Assert.Same(before, Game.Manager.P2);

		Type("CharacterSelector OnEnemySelect 3,40,6.5,7,8,5,extra");
		CharacterSheet taken = Game.Manager.P2;
		// The fields read as level, health, attack, defense, throw, index, and anything after the
		// sixth is ignored: "3,40,6.5,7,8,5,extra" gives Fighter5 at level 3 with 40 health.
		Assert.Equal(new object[] { 5, "Fighter5", 3, 40, 6.5f, 7f, 8f }, new object[] { Game.P2Index, taken.Name, taken.Level, taken.Health, taken.Attack, taken.Defense, taken.Throw });
		Assert.Equal("[7ba006]Health[-] 40", Text("P2Health"));
	}
}
