// The host's part of the engine: the scenes that the editor used to hold, built in code from the
// project's classes, the blank placeholder assets they load, and typed taps delivered as messages.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using UnityEngine;

/// <summary>
/// Every scene is built in code from here; Boot must run before Input, since it installs Build as
/// the level loader and loads the menu.
/// </summary>
public static class Scenes
{
	/// <summary>
	/// Level numbers the scripts pass to LoadLevel; Build matches on these, so any other number
	/// leaves only the objects kept across loads.
	/// </summary>
	public const int Menu = 1, Arcade = 2, Battle = 3, Dialogue = 4, Home = 10;
	/// <summary>
	/// One frame's seconds; the wait command counts 30 of these per second.
	/// </summary>
	public const float Frame = 1f / 30;
	public const int FighterCount = 12, ItemCount = 16;

	/// <summary>The persistent objects and the placeholders, then level 1, as the first scene did.</summary>
	public static void Boot()
	{
		// Reset empties objects and assets so that a second Boot starts from nothing; the loader
		// hook goes in before LoadLevel asks for Menu.
		StandIn.Reset();
		StandIn.LoadScene = Build;
		PlaceAssets();

		// Each persistent object is built inactive, so its scripts wake only when switched on
		// after every field is set; Localization's Awake, for one, reads languages as soon as it
		// wakes.
		GameObject hero = Inactive("HeroTime", null);
		Game game = hero.AddComponent<Game>();
		game.CoinModifier = 10;
		game.RatingURL = "market://details?id=example.herotime";

		GameObject characters = Inactive("Character", null);
		characters.AddComponent<Character>().Characters = Fighters();

		GameObject campaign = Inactive("Campaign", null);
		// Two missions: the first is open, its three nodes chained by UnlockNode parameters 1 and
		// 2 from an open first node; the second is closed, with two closed nodes.
		campaign.AddComponent<Campaign>().Missions = new[] {
			Mission(true, Node(true, Act(NodeEndActions.DialogueState, 1), Act(NodeEndActions.UnlockNode, 1)),
				Node(false, Act(NodeEndActions.UnlockNode, 2)),
				Node(false, Act(NodeEndActions.EndMission, 0), Act(NodeEndActions.UnlockNext, 0), Act(NodeEndActions.MapState, 2))),
			Mission(false, Node(false, Act(NodeEndActions.DialogueState, 2), Act(NodeEndActions.UnlockNode, 1)),
				Node(false, Act(NodeEndActions.EndMission, 1), Act(NodeEndActions.Level, Dialogue))) };

		GameObject items = Inactive("Item", null);
		ItemEntry[] entries = new ItemEntry[ItemCount];
		for (int i = 0; i < ItemCount; i++) entries[i] = new ItemEntry { Name = "Item" + i, Price = 50 * (i + 1) };
		items.AddComponent<Item>().Items = entries;

		GameObject survival = Inactive("Survival", null);
		// Each end action's Parameter is a node index for ProcessNodeResults: finishing node 0
		// opens node 1, and finishing node 1 opens reward node 2, which opens nothing.
		survival.AddComponent<Survival>().Nodes = new[] {
			new SurvivalNode { EnemyCount = 2, Unlocked = true, EndActions = new[] { new SurvivalNodeEndAction { Action = SurvivalNodeEndActions.UnlockNode, Parameter = 1 } } },
			new SurvivalNode { EnemyCount = 3, EndActions = new[] { new SurvivalNodeEndAction { Action = SurvivalNodeEndActions.UnlockReward, Parameter = 2 } } },
			new SurvivalNode { Type = SurvivalNodeTypes.Reward, EndActions = new SurvivalNodeEndAction[0] } };

		GameObject localization = Inactive("Localization", null);
		// English.txt must be embedded in the assembly that holds Game; without it the stream is
		// null and the StreamReader constructor throws.
		using (StreamReader english = new StreamReader(typeof(Game).Assembly.GetManifestResourceStream("English.txt")))
			localization.AddComponent<Localization>().languages = new[] { new TextAsset { name = "English", text = english.ReadToEnd() } };

		GameObject audio = Inactive("Audio", null);
		audio.AddComponent<AudioSource>();
		audio.AddComponent<Audio>();

		// Switched on in array order, so Awake and OnEnable run for Game first, then Character,
		// Campaign and the rest; Main and Start wait for the next step.
		foreach (GameObject go in new[] { hero, characters, campaign, items, survival, localization, audio }) go.active = true;
		// LoadLevel only records Menu; this step runs the managers' Main and Start, then at its
		// end removes the objects not kept and calls Build(Menu).
		Application.LoadLevel(Menu);
		StandIn.Step(Frame);
	}

	/// <summary>
	/// One typed line, then a frame: "object message [argument]" is a tap on that object, whose
	/// message goes up to the script that takes it; "key KeyCode"; "wait seconds".
	/// </summary>
	public static void Input(string line)
	{
		// At most three words, the last keeping the rest of the line: "Panel Say hello world"
		// gives Panel, Say and "hello world".
		string[] words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
		if (words.Length == 0) return;
		// Frames are seconds times 30, truncated: wait 0.5 steps 15 here and wait 0.05 steps one,
		// each followed by the frame every line ends with.
		if (words[0] == "wait" && words.Length > 1)
			for (int i = (int)(float.Parse(words[1], CultureInfo.InvariantCulture) * 30); i > 0; i--) StandIn.Step(Frame);
		else if (words[0] == "key" && words.Length > 1)
			StandIn.PressKey((KeyCode)Enum.Parse(typeof(KeyCode), words[1]));
		else if (words.Length > 1)
		{
			GameObject target = GameObject.Find(words[0]);
			int number;
			// A third word that parses as an int goes as a number, else as text: Shop Buy 3 passes
			// 3, Shop Buy red passes red; two words pass nothing.
			object argument = words.Length < 3 ? null : int.TryParse(words[2], out number) ? (object)number : words[2];
			// Only a Collider that is present and disabled refuses a tap; an object without one
			// takes every tap.
			Collider button = target ? target.GetComponent<Collider>() : null;
			if (!target) Console.WriteLine("(nothing called " + words[0] + " is on show)");
			else if (button != null && !button.enabled) Console.WriteLine("(" + words[0] + " takes no taps now)");
			else if (Game.Manager && Game.Manager.isUIDisabled) Console.WriteLine("(the UI is waiting for the store)");
			else
			{
				// As a button's message reaches the script of the panel that holds it.
				while (target.transform.parent != null && !Receives(target, words[1])) target = target.transform.parent.gameObject;
				// If nothing up to the root declares the method, the root receives it anyway, and
				// SendMessage, which requires a receiver, logs an error.
				target.SendMessage(words[1], argument);
			}
		}
		StandIn.Step(Frame);
	}

	static bool Receives(GameObject go, string message)
	{
		foreach (Component script in go.GetComponents(typeof(MonoBehaviour)))
			if (script.GetType().GetMethod(message, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance) != null) return true;
		return false;
	}

	/// <summary>The scene loader: builds the level Application.LoadLevel asked for.</summary>
	public static void Build(int level)
	{
		if (level == Menu) Show(Inactive("Menu", null));
		else if (level == Home) BuildHome();
		else if (level == Arcade) BuildArcade();
		else if (level == Battle) BuildBattle();
		else if (level == Dialogue)
		{
			GameObject go = Inactive("Dialogue", null);
			go.AddComponent<DialogueManager>().Dialogues = Enum.GetNames(typeof(DialogueStates));
			Show(go);
		}
	}

	static void BuildHome()
	{
		GameObject go = Inactive("BensHomeController", null);
		BensHomeController home = go.AddComponent<BensHomeController>();
		Fill(home);
		Fill(home.ItemList.AddComponent<CoinsController>());
		Fill(home.AlienList.AddComponent<AlienBuyController>());
		Show(go, home.ItemList, home.AlienList);
	}

	static void BuildArcade()
	{
		GameObject go = Inactive("ArcadeController", null);
		ArcadeController arcade = go.AddComponent<ArcadeController>();
		Fill(arcade);
		CharacterSelectController select = arcade.CharacterSelector.AddComponent<CharacterSelectController>();
		Fill(select);
		Show(go, arcade.LevelSelector, arcade.CharacterSelector, arcade.StageSelector);
	}

	static void BuildBattle()
	{
		Show(Inactive("P1Start", null)).tag = "P1Start";
		GameObject p2Start = Show(Inactive("P2Start", null));
		p2Start.tag = "P2Start";
		p2Start.transform.position = new Vector3(4, 0, 0);
		GameObject mainCamera = Inactive("Main Camera", null);
		mainCamera.tag = "MainCamera";
		mainCamera.AddComponent<Camera>();
		Show(mainCamera);
		GameObject cam = Inactive("Cam", null);
		cam.AddComponent<CameraController>();
		Show(cam);

		GameObject go = Inactive("BattleController", null);
		BattleController battle = go.AddComponent<BattleController>();
		battle.AutoGenerate = true;
		Fill(battle);
		// The scripts turn the screen tap on only while a bonus chance is open.
		battle.BtnScreen.enabled = false;
		Animation text = battle.BattleTextHolder.gameObject.AddComponent<Animation>();
		// The text clips call OnStateEnd at their last instant, 1.5 s and 0.3 s in; the event
		// climbs from the text holder, a child that Fill made, to the BattleController on the
		// root.
		text.AddClip(Clip(1.5f, WrapMode.Once, "OnStateEnd", 1.5f), "BounceInOut");
		text.AddClip(Clip(0.3f, WrapMode.Once, "OnStateEnd", 0.3f), "ScaleOut");
		battle.P1DamageIndicator.AddComponent<Animation>().AddClip(Clip(1, WrapMode.Once, "OnDamageEnd", 1), "LeftDamageInOut");
		battle.P2DamageIndicator.AddComponent<Animation>().AddClip(Clip(1, WrapMode.Once, "OnDamageEnd", 1), "RightDamageInOut");
		// BattleController wakes only here, once AutoGenerate, the filled fields and the clips are
		// in place; its three panels stay off.
		Show(go, battle.characterPanel, battle.pauseMenu, battle.SurvivalProgress);
	}

	/// <summary>Gives every empty UI field of a script a child object of its own, named after the field.</summary>
	static void Fill(MonoBehaviour script)
	{
		// Public instance fields only; value types are never null and so are skipped, and a
		// reference set before Fill keeps its value.
		foreach (FieldInfo field in script.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
		{
			Type type = field.FieldType;
			if (field.GetValue(script) != null) continue;
			// The panel's label prints its field name with "on show" each time the panel comes on.
			if (type == typeof(GameObject)) field.SetValue(script, Panel(field.Name, script.gameObject));
			else if (type == typeof(Transform)) field.SetValue(script, Inactive(field.Name, script.gameObject).transform);
			else if (typeof(Component).IsAssignableFrom(type)) field.SetValue(script, Inactive(field.Name, script.gameObject).AddComponent(type));
			else if (type.IsArray && typeof(Component).IsAssignableFrom(type.GetElementType()))
			{
				Array slots = Array.CreateInstance(type.GetElementType(), 3);
				for (int i = 0; i < 3; i++) slots.SetValue(Inactive(field.Name + i, script.gameObject).AddComponent(type.GetElementType()), i);
				field.SetValue(script, slots);
			}
		}
	}

	/// <summary>A panel or part of the screen, with a line that tells when it comes on show.</summary>
	static GameObject Panel(string name, GameObject parent)
	{
		GameObject go = Inactive(name, parent);
		go.AddComponent<UILabel>().text = "on show";
		return go;
	}

	static GameObject Inactive(string name, GameObject parent)
	{
		GameObject go = new GameObject(name);
		go.active = false;
		if (parent) go.transform.parent = parent.transform;
		return go;
	}

	/// <summary>Turns a built tree on, leaving the panels that are not on show off.</summary>
	static GameObject Show(GameObject go, params GameObject[] hidden)
	{
		// A hidden object returns before its children are visited, so its whole subtree stays off.
		if (Array.IndexOf(hidden, go) >= 0) return go;
		go.active = true;
		for (int i = 0; i < go.transform.childCount; i++) Show(go.transform.GetChild(i).gameObject, hidden);
		return go;
	}

	static CharacterSheet[] Fighters()
	{
		// Stats vary with i: for i = 4, Type (CharacterType)1, health 38, Speed 3, attack 6,
		// defense 6, throw 4; only the first three are unlocked and only the last uses the wide
		// camera.
		CharacterSheet[] sheets = new CharacterSheet[FighterCount];
		for (int i = 0; i < FighterCount; i++)
			sheets[i] = new CharacterSheet {
				Name = "Fighter" + i, AltName = "Fighter" + i + " Rival", Type = (CharacterType)(i % 3),
				baseHealth = 30 + 2 * i, hpModifier = 10, Speed = 3 + i % 4, Luck = 5,
				baseAttack = 5 + i % 3, baseDefense = 4 + (i + 1) % 3, baseThrow = 4 + (i + 2) % 3,
				useWideCam = i == FighterCount - 1, Unlocked = i < 3 };
		return sheets;
	}

	static CampaignEntry Mission(bool unlocked, params CampaignNode[] nodes)
	{
		return new CampaignEntry { Unlocked = unlocked, Nodes = nodes };
	}

	static CampaignNode Node(bool unlocked, params NodeEndAction[] actions)
	{
		return new CampaignNode { Unlocked = unlocked, nodeEndActions = actions };
	}

	static NodeEndAction Act(NodeEndActions action, int parameter)
	{
		return new NodeEndAction { Action = action, Parameter = parameter };
	}

	/// <summary>Blank placeholders for the art: fighters, camera rigs, dialogues and callouts.</summary>
	static void PlaceAssets()
	{
		foreach (CharacterSheet sheet in Fighters())
		{
			GameObject fighter = Inactive(sheet.Name, null);
			GameObject hitBox = Inactive("HitBox", fighter);
			Animation clips = fighter.AddComponent<Animation>();
			foreach (AnimGroup group in Enum.GetValues(typeof(AnimGroup))) clips.AddClip(FighterClip(group), group.ToString());
			fighter.AddComponent<AnimationController>();
			fighter.AddComponent<ToggleObject>().HitObjects = new[] { hitBox };
			fighter.AddComponent<HitReaction>();
			fighter.AddComponent<RampSwitch>();
			// Placing takes the fighter and its HitBox out of the scene, so their scripts wake
			// only in the copies Instantiate makes.
			StandIn.Place("Characters/" + sheet.Name, fighter);
			foreach (string folder in new[] { "Cameras/", "Big Cameras/" })
				foreach (string side in new[] { "P1", "P2" })
					StandIn.Place(folder + sheet.Name + " " + side + " Cameras", Rig(sheet.Name + " " + side + " Cameras", side));
			StandIn.Place("Audio/Callouts/" + sheet.Name, new AudioClip { name = sheet.Name });
		}
		foreach (string dialogue in Enum.GetNames(typeof(DialogueStates)))
		{
			GameObject go = Inactive(dialogue, null);
			go.AddComponent<UILabel>().text = dialogue + " dialogue";
			StandIn.Place("Dialogues/" + dialogue, go);
		}
	}

	static GameObject Rig(string name, string side)
	{
		GameObject rig = Inactive(name, null);
		foreach (string shot in new[] { "Intro", "Attack1Cam", "Attack2Cam", "Attack3Cam", "BreakCam", "SpecialCam" })
		{
			GameObject go = Inactive(side + shot, rig);
			go.tag = side + shot;
			// The shot object is on and only its camera is off, so enabling a copied rig's camera
			// prints it as the shot now shown.
			go.active = true;
			go.AddComponent<Camera>().enabled = false;
		}
		return rig;
	}

	/// <summary>
	/// Attacks land their hit early and end last, so the fighter taking it has flinched before the
	/// slot is over; Block, Fall, Dazed and Faint hold.
	/// </summary>
	static AnimationClip FighterClip(AnimGroup group)
	{
		// Attacks run one second with the hit 0.4 s in; a flinch started then lasts 0.4 s and ends
		// near 0.8 s, before the attack does.
		switch (group)
		{
			case AnimGroup.Attack1: case AnimGroup.Attack2: case AnimGroup.Attack3:
			case AnimGroup.Throw: case AnimGroup.Special:
				return Clip(1, WrapMode.Once, "OnAttackHit", 0.4f);
			case AnimGroup.Block: case AnimGroup.Fall: case AnimGroup.Dazed: case AnimGroup.Faint:
				// ClampForever keeps the clip playing past its length, so isPlaying stays true and
				// AnimationController never marks it done.
				return Clip(0.5f, WrapMode.ClampForever, null, 0);
			case AnimGroup.Idle:
				return Clip(1, WrapMode.Once, null, 0);
			case AnimGroup.BlockFlinch: case AnimGroup.FallFlinch:
				return Clip(0.4f, WrapMode.Once, null, 0);
			default:
				return Clip(0.5f, WrapMode.Once, null, 0);
		}
	}

	static AnimationClip Clip(float length, WrapMode wrap, string eventName, float eventTime)
	{
		AnimationClip clip = new AnimationClip { length = length, wrapMode = wrap };
		if (eventName != null) clip.AddEvent(new AnimationEvent { functionName = eventName, time = eventTime });
		return clip;
	}
}
