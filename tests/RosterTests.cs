/*
 * Checks the roster's first-boot save and a later reload. In the saved sheet arrays, indexes 0 to
 * 3 hold health, attack, defense and throw, index 7 holds the level, index 8 the unlocked flag as
 * 1 and index 9 the arcade level. The Fighter4 round trip below confirms this layout.
 */
using UnityEngine;
using Xunit;

public class RosterTests : Play
{
	[Fact]
	public void FirstStartSavesEverySheetAndLaterStartsLoadIt()
	{
		Assert.Equal(Scenes.FighterCount, Character.CharList.Count);
		Assert.Equal(new float[] { 30, 5, 5, 6, 0, 0, 0, 1, 1, 1 }, ArrayPrefs.GetFloatArray("Fighter0CharacterSheet"));
		Assert.Same(Character.Manager.Characters[0], Game.Manager.P1);
		Assert.Same(Character.Manager.Characters[9], Game.Manager.P2);

		ArrayPrefs.SetFloatArray("Fighter4CharacterSheet", new float[] { 60, 9, 8, 7, 1, 2, 3, 4, 1, 5 });
		Restart();

		CharacterSheet saved = Character.CharList["Fighter4"];
		Assert.Equal(new object[] { 60, 9f, 8f, 7f, 4, true, 5 }, new object[] { saved.Health, saved.Attack, saved.Defense, saved.Throw, saved.Level, saved.Unlocked, saved.ArcadeLevel });
		Assert.Empty(StandIn.Errors);
	}
}
