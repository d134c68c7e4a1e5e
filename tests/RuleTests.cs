/*
 * Exercises BattleController's rules: move pairs resolving into an action and a reply, the move
 * and type advantage tables, damage and healing, blocks, experience spending and fighter
 * generation. Most tests call Battle first so that Manager, both fighters and the action arrays
 * exist. They then write the static P1Action, P2Action and Game fields directly, call one
 * controller method and read the result back from the same statics. Because those statics are
 * shared, Resolve and Hit set every field they assert on before each call.
 */
using UnityEngine;
using Xunit;

public class RuleTests : Play
{
	/// <summary>
	/// Sets and resolves only slot 0 of each move array. The fresh three-slot arrays start at None,
	/// so a result left by the previous case cannot pass for this one's.
	/// </summary>
	static void Resolve(ActionTypes p1, ActionTypes p2, ActionStates first, ActionStates reply)
	{
		BattleController.P1Action[0] = p1;
		BattleController.P2Action[0] = p2;
		Game.ActionState = new ActionStates[3];
		Game.CounterState = new ActionStates[3];
		BattleController.Manager.GenerateActionState(0);
		Assert.Equal((first, reply), (Game.ActionState[0], Game.CounterState[0]));
	}

	[Fact]
	public void MovesResolveIntoWhoActsAndWhoReplies()
	{
		Battle();
		// Player one (speed 3) is slower than the slot 9 fighter (speed 4).
		Resolve(ActionTypes.Attack, ActionTypes.Attack, ActionStates.P2Attack, ActionStates.P1Attack);
		Resolve(ActionTypes.FastAttack, ActionTypes.ChargeAttack, ActionStates.P1FastAttack, ActionStates.P2ChargeAttack);
		Resolve(ActionTypes.ChargeAttack, ActionTypes.FastAttack, ActionStates.P2FastAttack, ActionStates.P1ChargeAttack);
		Resolve(ActionTypes.Attack, ActionTypes.Defend, ActionStates.P2Defend, ActionStates.None);
		// A Counter becomes a FastAttack reply by its owner: here player two counters player one's
		// Attack, and on the next line player one counters a ChargeAttack.
		Resolve(ActionTypes.Attack, ActionTypes.Counter, ActionStates.P2Counter, ActionStates.P2FastAttack);
		Resolve(ActionTypes.Counter, ActionTypes.ChargeAttack, ActionStates.P1Counter, ActionStates.P1FastAttack);
		// Defend against Counter leaves nothing to resolve and is expected as Skip.
		Resolve(ActionTypes.Defend, ActionTypes.Counter, ActionStates.Skip, ActionStates.None);
		Resolve(ActionTypes.Defend, ActionTypes.HealthBreak, ActionStates.P2Throw, ActionStates.None);
		Resolve(ActionTypes.Taunt, ActionTypes.Taunt, ActionStates.P1Taunt, ActionStates.P2Taunt);
		Resolve(ActionTypes.Taunt, ActionTypes.Attack, ActionStates.P2Attack, ActionStates.None);
		Resolve(ActionTypes.DamageBreak, ActionTypes.Taunt, ActionStates.P1Throw, ActionStates.None);
		// When both sides break, both throw, with player two first, as in the Attack against
		// Attack case.
		Resolve(ActionTypes.Break, ActionTypes.HealthBreak, ActionStates.P2Throw, ActionStates.P1Throw);
		Resolve(ActionTypes.Special, ActionTypes.Attack, ActionStates.P1Special, ActionStates.None);
		Resolve(ActionTypes.Special, ActionTypes.Special, ActionStates.P2Special, ActionStates.P1Special);
		Resolve(ActionTypes.Defend, ActionTypes.Special, ActionStates.P2Special, ActionStates.None);

		// Speed ties go to player one.
		Game.Manager.P1.Speed = Game.Manager.P2.Speed;
		Resolve(ActionTypes.Attack, ActionTypes.Attack, ActionStates.P1Attack, ActionStates.P2Attack);
	}

	[Fact]
	public void ASpecialMetByThreeDefendsIsAbsorbed()
	{
		Battle();
		// GenerateActionState(2) reads all three slots and is expected to write its verdict into
		// ActionState slot 0. Three Specials met by three Defends give the defender's
		// DefendSpecial.
		BattleController.P1Action = new[] { ActionTypes.Special, ActionTypes.Special, ActionTypes.Special };
		BattleController.P2Action = new[] { ActionTypes.Defend, ActionTypes.Defend, ActionTypes.Defend };
		BattleController.Manager.GenerateActionState(2);
		Assert.Equal(ActionStates.P2DefendSpecial, Game.ActionState[0]);

		BattleController.P1Action = new[] { ActionTypes.Defend, ActionTypes.Defend, ActionTypes.Defend };
		BattleController.P2Action = new[] { ActionTypes.Special, ActionTypes.Special, ActionTypes.Special };
		BattleController.Manager.GenerateActionState(2);
		Assert.Equal(ActionStates.P1DefendSpecial, Game.ActionState[0]);

		// Slot 0 is cleared to None first, so the assert shows that an Attack in slot 2, which
		// breaks the run of Defends, yields no DefendSpecial.
		BattleController.P1Action[2] = ActionTypes.Attack;
		Game.ActionState[0] = ActionStates.None;
		BattleController.Manager.GenerateActionState(2);
		Assert.Equal(ActionStates.None, Game.ActionState[0]);
	}

	[Fact]
	public void MoveAndTypeAdvantagesFollowTheirTriangles()
	{
		// FastAttack beats HealthBreak, Attack beats Taunt, Break beats Counter and Special beats
		// Taunt. Break has no advantage over Break, and Defend has none over Attack.
		Assert.True(BattleController.AttackAdvantage(ActionTypes.FastAttack, ActionTypes.HealthBreak));
		Assert.True(BattleController.AttackAdvantage(ActionTypes.Attack, ActionTypes.Taunt));
		Assert.False(BattleController.AttackAdvantage(ActionTypes.Attack, ActionTypes.Defend));
		Assert.False(BattleController.AttackAdvantage(ActionTypes.ChargeAttack, ActionTypes.Attack));
		Assert.True(BattleController.AttackAdvantage(ActionTypes.Break, ActionTypes.Counter));
		Assert.False(BattleController.AttackAdvantage(ActionTypes.DamageBreak, ActionTypes.Attack));
		Assert.False(BattleController.AttackAdvantage(ActionTypes.Break, ActionTypes.Break));
		Assert.True(BattleController.AttackAdvantage(ActionTypes.Special, ActionTypes.Taunt));
		Assert.False(BattleController.AttackAdvantage(ActionTypes.Special, ActionTypes.Counter));
		Assert.False(BattleController.AttackAdvantage(ActionTypes.Defend, ActionTypes.Attack));

		// Types form the cycle Power over Defense, Defense over Speed and Speed over Power. The
		// reverse pairing is Bad, and a type against itself is Normal.
		Assert.Equal(Advantage.Good, BattleController.GetAdvantage(CharacterType.Power, CharacterType.Defense));
		Assert.Equal(Advantage.Good, BattleController.GetAdvantage(CharacterType.Defense, CharacterType.Speed));
		Assert.Equal(Advantage.Good, BattleController.GetAdvantage(CharacterType.Speed, CharacterType.Power));
		Assert.Equal(Advantage.Bad, BattleController.GetAdvantage(CharacterType.Power, CharacterType.Speed));
		Assert.Equal(Advantage.Normal, BattleController.GetAdvantage(CharacterType.Defense, CharacterType.Defense));
	}

	/// <summary>Player one's hit of 10 on slot 0; returns the damage player two took.</summary>
	static float Hit(ActionTypes p1, ActionTypes p2)
	{
		// Resets slot 0, the state index, player two's health of 38 and the pending damage of 10,
		// so every hit is measured from the same start.
		BattleController.P1Action[0] = p1;
		BattleController.P2Action[0] = p2;
		BattleController.ActionStateIndex = 0;
		Game.Manager.P2Health = 38;
		Game.P2DamageTaken = 10;
		BattleController.Manager.ApplyDamage();
		return 38 - Game.Manager.P2Health;
	}

	[Fact]
	public void DamageTakesTypeMoveAndCritModifiers()
	{
		BattleController battle = Battle();
		// Luck -1 is used for the hits with fixed values; only the luck-100 hits further down
		// expect the Critical! label.
		Game.Manager.P1.Luck = -1;
		// Attack into Break deals 11 with a Good label. Later expected values are shares of that
		// 11: 8.8 is 11 × 0.8 for FastAttack, 5.5 is 11 × 0.5 for ChargeAttack and 14.85 is 11 ×
		// 1.35 for the critical hit.
		Assert.Equal(11, Hit(ActionTypes.Attack, ActionTypes.Break));
		Assert.Equal(new object[] { "Good", 1, 10 }, new object[] { battle.P2DamageType.text, BattleController.P1ActionSum, Game.CoinsGained });
		Assert.Equal(10, Hit(ActionTypes.Attack, ActionTypes.Attack));
		Assert.Equal(8.8f, Hit(ActionTypes.FastAttack, ActionTypes.Break), 3);
		Assert.Equal(5.5f, Hit(ActionTypes.ChargeAttack, ActionTypes.Break));
		// The four hits so far leave player one's special bar at 1.
		Assert.Equal(1, Game.Manager.P1Special);

		// Changing player one's type to Speed raises the Attack into Break hit from 11 to 12 with
		// Great!. Defense lowers a plain Attack from 10 to 9 with Bad.
		Game.Manager.P1.Type = CharacterType.Speed;
		Assert.Equal(12, Hit(ActionTypes.Attack, ActionTypes.Break));
		Assert.Equal("Great!", battle.P2DamageType.text);
		Game.Manager.P1.Type = CharacterType.Defense;
		Assert.Equal(9, Hit(ActionTypes.Attack, ActionTypes.Attack));
		Assert.Equal("Bad", battle.P2DamageType.text);

		Game.Manager.P1.Type = CharacterType.Power;
		Game.Manager.P1.Luck = 100;
		Assert.Equal(14.85f, Hit(ActionTypes.Attack, ActionTypes.Break), 3);
		Assert.Equal("Critical!", battle.P2DamageType.text);
		// In the Bonus state, FastAttack is expected to deal the full 14.85 of the Attack before
		// it rather than the 0.8 share.
		battle.BattleState = BattleStates.Bonus;
		Assert.Equal(14.85f, Hit(ActionTypes.FastAttack, ActionTypes.Break), 3);
	}

	[Fact]
	public void BreaksHealTheAttackerAndSpecialsSpendTheBar()
	{
		Battle();
		Game.Manager.P1.Luck = -1;
		Game.Manager.P1Health = 20;
		// Player one starts at 20 health, and the 5.5 that Break deals is added back, giving 25.5.
		// HealthBreak then deals 0 yet lifts player one to 30.
		Assert.Equal(5.5f, Hit(ActionTypes.Break, ActionTypes.Defend));
		Assert.Equal(25.5f, Game.Manager.P1Health);
		Assert.Equal(0, Hit(ActionTypes.HealthBreak, ActionTypes.Defend));
		Assert.Equal(30, Game.Manager.P1Health);

		// A Special with a bar of 3 is expected to empty the bar to 0.
		Game.Manager.P1Special = 3;
		Hit(ActionTypes.Special, ActionTypes.Attack);
		Assert.Equal(0, Game.Manager.P1Special);
	}

	[Fact]
	public void BlocksShowBlockedAndMoveTheStreak()
	{
		BattleController battle = Battle();
		AnimationController p1 = (AnimationController)GameObject.FindWithTag("P1").GetComponent(typeof(AnimationController));
		AnimationController p2 = (AnimationController)GameObject.FindWithTag("P2").GetComponent(typeof(AnimationController));
		// When both fighters show Block, ApplyDamage labels each side Blocked and leaves the
		// streak at 0 and the coins at 10. Switching player one to BlockFlinch then moves
		// P1ActionSum from 0 to -1 while the coins stay at 10.
		p1.CurrentAnim = AnimGroup.Block;
		p2.CurrentAnim = AnimGroup.Block;
		BattleController.P1ActionSum = 0;
		battle.ApplyDamage();

		Assert.Equal(0, BattleController.P1ActionSum);
		Assert.Equal(10, Game.CoinsGained);
		Assert.Equal(new[] { "[009cff]Blocked[-]", "[009cff]Blocked[-]" }, new[] { battle.P1Damage.text, battle.P2Damage.text });

		p1.CurrentAnim = AnimGroup.BlockFlinch;
		battle.ApplyDamage();
		Assert.Equal(-1, BattleController.P1ActionSum);
		Assert.Equal(10, Game.CoinsGained);
	}

	[Fact]
	public void ExperienceBuysStatPointsLevelsAndIsSaved()
	{
		Battle();
		CharacterSheet p1 = Game.Manager.P1;
		// Attack 20 with 15 stored and 10 gained makes 25 experience, and ending at Attack 21 with
		// 5 left matches one point costing 20. Defense goes from 5 to 7 on 11 experience, matching
		// points costing 5 and then 6.
		p1.Attack = 20;
		p1.AttackExp = 15;
		Game.AttackExpGain = 10;
		Game.DefenseExpGain = 11;
		BattleController.Manager.AllocateExp();

		Assert.Equal(new float[] { 21, 5, 7, 0 }, new[] { p1.Attack, p1.AttackExp, p1.Defense, p1.DefenseExp });
		Assert.Equal(new[] { 4, 50 }, new[] { p1.Level, p1.Health });
		// AllocateExp saves the sheet itself: index 4 of the Fighter0 array now holds the
		// AttackExp of 5, and index 7 holds the new level of 4.
		Assert.Equal(new float[] { 50, 21, 7, 6, 5, 0, 0, 4, 1, 1 }, ArrayPrefs.GetFloatArray("Fighter0CharacterSheet"));

		// At Throw 300 with 400 experience and Level 99, neither stat rises, 100 experience stays
		// on the sheet and Health stays at 50.
		p1.Throw = 300;
		Game.BreakExpGain = 400;
		p1.Level = 99;
		BattleController.Manager.AllocateExp();
		Assert.Equal(new float[] { 300, 100 }, new[] { p1.Throw, p1.ThrowExp });
		Assert.Equal(new[] { 99, 50 }, new[] { p1.Level, p1.Health });
	}

	[Fact]
	public void GeneratedFightersScaleWithLevel()
	{
		CharacterSheet original = Character.Manager.Characters[4];
		// Generating from fighter 4 at level 3 returns a separate, pregenerated sheet and leaves
		// the original at level 1.
		CharacterSheet copy = original.GenerateCharacter(3, 3);
		Assert.NotSame(original, copy);
		Assert.Equal(new object[] { 3, 48, 12f, 12f, 8f, true }, new object[] { copy.Level, copy.Health, copy.Attack, copy.Defense, copy.Throw, copy.Pregen });
		Assert.Equal(1, original.Level);

		original.baseAttack = 30;
		// Raising baseAttack to 30 moves the level 3 Attack from 12 to 24.
		Assert.Equal(24f, original.GenerateCharacter(3, 3).Attack);
		// Forty draws with bounds 2 and 4 are all expected to land on level 2 or 3.
		for (int i = 0; i < 40; i++)
			Assert.InRange(original.GenerateCharacter(2, 4).Level, 2, 3);

		// The manager's form instead rewrites fighter 4's own sheet: the same object comes back at
		// level 2 with health 38, which is 10 below the level 3 copy's 48.
		CharacterSheet shared = Character.Manager.GenerateCharacter(4, 2, 2);
		Assert.Same(original, shared);
		Assert.Equal(new object[] { 2, 38, true }, new object[] { shared.Level, shared.Health, shared.Pregen });
	}

	[Fact]
	public void ArraysAndFlagsAreSavedThroughSecurePrefs()
	{
		// Values written through ArrayPrefs land under SecurePrefs keys and survive Restart. A
		// missing key reads as an empty array or false, and a flag set to false reads back false.
		ArrayPrefs.SetFloatArray("Test", new[] { 1.5f, -2, 0 });
		ArrayPrefs.SetBool("Flag", true);
		Assert.True(SecurePrefs.HasKey("Test") && SecurePrefs.HasKey("Flag"));
		Restart();

		Assert.Equal(new[] { 1.5f, -2, 0 }, ArrayPrefs.GetFloatArray("Test"));
		Assert.True(ArrayPrefs.GetBool("Flag"));
		Assert.Empty(ArrayPrefs.GetFloatArray("Missing"));
		Assert.False(ArrayPrefs.GetBool("Missing"));
		ArrayPrefs.SetBool("Flag", false);
		Assert.False(ArrayPrefs.GetBool("Flag"));
	}
}
