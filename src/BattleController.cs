/*
 * Runs one duel between two fighters as a state machine held in BattleState. Initialize spawns
 * both fighters and their cameras. Each round both sides fill three action slots (P1Action,
 * P2Action) through the button handlers, GenerateAction or the OnEnemy* handlers, and
 * GenerateActionState turns each slot into a first mover in Game.ActionState and an optional reply
 * in Game.CounterState. Update refreshes the HUD and starts CheckStates every frame; CheckStates
 * plays a slot's animations and moves on once both AnimationControllers report done. ApplyDamage,
 * OnStateEnd and OnDamageEnd are public entry points that settle hits, advance timed states and
 * tick the multiplayer countdown, and much of the shared state is static or lives on Game.
 */
using UnityEngine;
using System.Collections;

public class BattleController : MonoBehaviour
{
	/// <summary>
	/// Set by Main through FindObjectOfType. Much of the class writes HUD labels through it, as in
	/// BattleController.Manager.P1Damage, so it must point at this instance before damage, revive
	/// or countdown text is shown.
	/// </summary>
	public static BattleController Manager;
		
	/// <summary>
	/// Filled by Update with Mathf.InverseLerp(0, max health, current health), a fraction clamped
	/// to 0..1; for example 45 of 60 health gives 0.75.
	/// </summary>
	public UISlider P1HealthBar;
	public UISlider P2HealthBar;
	
	/// <summary>
	/// Shown only while the matching special meter is above 0, using the sprite named after the
	/// meter value, such as P1Special2 at a meter of 2.
	/// </summary>
	public UISprite P1SpecialBar;
	public UISprite P2SpecialBar;
	
	/// <summary>
	/// Rewritten only when the matching bar value changes, with health rounded up, so 0.4 health
	/// left still reads HP: 1.
	/// </summary>
	public UILabel P1HP;
	public UILabel P2HP;
	
	public UILabel P1Name;
	public UILabel P2Name;
	
	public UISprite P1Portrait;
	public UISprite P2Portrait;
	
	public UISprite P1Type;
	public UISprite P2Type;
	
	/// <summary>
	/// Written by Update as at least two digits, so turn 7 shows 07 and turn 123 shows 123.
	/// </summary>
	public UILabel TurnCounter;
	
	public UISprite BtnAttack;
	public UISprite BtnDefend;
	public UISprite BtnThrow;
	
	/// <summary>
	/// Enabled by Update only during Select and outside multiplayer, so the pause button does not
	/// respond while a slot is playing or during an online match.
	/// </summary>
	public BoxCollider BtnPause;
	/// <summary>
	/// Enabled when a bonus chance opens after the third slot, and disabled again by OnScreenTap or
	/// by OnStateEnd when the chance lapses.
	/// </summary>
	public BoxCollider BtnScreen;
	
	/// <summary>
	/// Submenu tweens opened and closed through OnAttack, OnDefend and OnThrow. Whether each is
	/// open is tracked in AttackOpen, DefenseOpen and BreakOpen, not read back from the tween.
	/// </summary>
	public TweenScale AttackActions;
	public TweenScale DefenseActions;
	public TweenScale BreakActions;
	
	/// <summary>
	/// Parent of the action buttons; Update hides it outside Select and once the player's third
	/// slot is filled.
	/// </summary>
	public GameObject ActionParent;
	
	/// <summary>
	/// Per-side slot widgets indexed 0..2, one per action slot. Update sets their sprites from the
	/// action arrays, and CheckStates plays the colour tweens to highlight the slot being resolved.
	/// </summary>
	public UISprite[] P1ActionSlotBG;
	public TweenColor[] P1ActionSlotBGColor;
	public UISprite[] P1ActionSlotFG;
	public TweenColor[] P1ActionSlotFGColor;
	
	public UISprite[] P2ActionSlotBG;
	public TweenColor[] P2ActionSlotBGColor;
	public UISprite[] P2ActionSlotFG;
	public TweenColor[] P2ActionSlotFGColor;
	
	/// <summary>
	/// Net tally of favourable exchanges for the player this round. ApplyDamage adds 1 when P1
	/// blocks or lands an advantaged hit and subtracts 1 when P2 does the same. After slot 2 a
	/// tally of +3 opens the Bonus Attack chance and -3 the Sudden Block chance; Reset, OnScreenTap
	/// and OnStateEnd set it back to 0.
	/// </summary>
	public static int P1ActionSum;
	
	/// <summary>
	/// Visible only during Select, with a full meter of 3, and before any slot is chosen;
	/// EnemySpecial mirrors the same rule for P2's meter.
	/// </summary>
	public Transform SpecialButton;
	public Transform EnemySpecial;
	
	/// <summary>
	/// Centre banner used for round, win, loss, match-over and bonus messages, animated through its
	/// BounceInOut clip.
	/// </summary>
	public Transform BattleTextHolder;
	public UILabel BattleText;
	public UILabel SmallText;
	
	/// <summary>
	/// Floating damage readouts. The value label first receives an NGUI colour tag such as
	/// [FF8100], and the number and closing [-] are appended afterwards.
	/// </summary>
	public UILabel P1DamageType;
	public UILabel P1Damage;
	
	public GameObject P1DamageIndicator;
	
	public UILabel P2DamageType;
	public UILabel P2Damage;
	
	public GameObject P2DamageIndicator;
	
	/// <summary>
	/// Shown only in Survival, where the label reads the current enemy over the node's enemy count.
	/// </summary>
	public GameObject SurvivalProgress;
	public UILabel SurvivalLabel;
	
	/// <summary>
	/// Turns starts at round 1. OldTurns starts at -1, so the first Update always writes the
	/// counter.
	/// </summary>
	private int Turns = 1;
	private int OldTurns = -1;
		
	/// <summary>
	/// The three chosen actions per side for the current round, indexed by slot. They are static
	/// and replaced with fresh arrays in Awake and Reset, so each slot starts each round at the
	/// enum's default value.
	/// </summary>
	public static ActionTypes[] P1Action;
	public static ActionTypes[] P2Action;
	
	/// <summary>
	/// Next player slot to fill, 0..2. In single player EnemyAction and GenerateAction also write
	/// P2's slot at this index, so both sides fill their slots in step.
	/// </summary>
	public static int ActionIndex = 0;
	/// <summary>
	/// Next remote slot to fill in multiplayer, advanced only by EnemyAction and kept at 2 once
	/// reached.
	/// </summary>
	public static int EnemyIndex = 0;
	
	/// <summary>
	/// Slot currently resolving during Action and Counter, moved from 0 to 2 by CheckStates.
	/// </summary>
	public static int ActionStateIndex = 0;
	
	public BattleStates BattleState = BattleStates.None;
	
	GameObject P1;
	GameObject P2;
	
	AnimationController P1Animator;
	AnimationController P2Animator;
	
	/// <summary>
	/// When true and outside multiplayer, GenerateAction fills each empty enemy slot during Select.
	/// </summary>
	public bool AutoGenerate = false;
	/// <summary>
	/// When true, P2's chosen slots show hidden sprites during Select, except the first Foresight
	/// slots.
	/// </summary>
	public bool HideActions = false;
	
	/// <summary>
	/// Fixed seed 100, so critical-hit rolls follow the same sequence each time the app starts. The
	/// generator is static and is not reseeded between battles.
	/// </summary>
	public static System.Random battleRandom = new System.Random (100);
	
	public GameObject lifeBars;
	public GameObject characterPanel;
	public GameObject pauseMenu;
	
	/// <summary>
	/// Open flags for the three submenus. The *ActionScale handlers clear the others when one is
	/// open.
	/// </summary>
	bool AttackOpen = false;
	bool DefenseOpen = false;
	bool BreakOpen = false;
	
	public bool isInitialized = false;
	
	/// <summary>
	/// Experience per action, set once when the battle starts in WaitForPlayer or WaitForEnemy and
	/// added to Game's attack, defense or break pools as slots play.
	/// </summary>
	float ExpGain;
	
	/// <summary>
	/// Outcome set in the End branch of CheckStates and read by OnStateEnd when the End state
	/// finishes.
	/// </summary>
	public static bool HasWon = false;
	
	public bool enableBonus = true;

    /// <summary>
    /// Multiplayer timer for filling the remaining slots after a Special: specialTiming holds the
    /// next deadline and specialCounter the running clock.
    /// </summary>
    float specialCounter;
    float specialTiming;
	
	/// <summary>
	/// Multiplayer choice countdown. It is reset to MaxActionTime (10) when a choice is made or a
	/// submenu is open, and lowered by 1 on each OnDamageEnd.
	/// </summary>
	float ActionCounter;
	float MaxActionTime = 10f;
	
	/// <summary>
	/// Both must be true before OnStateEnd leaves the Start state.
	/// </summary>
	bool PlayerReady = false;
	bool EnemyReady = false;
	
	/// <summary>
	/// Localization source set by OnLocalize; Initialize and OnLocalize read every displayed string
	/// through it.
	/// </summary>
	Localization loc;
	
	/// <summary>
	/// Localized strings cached by OnLocalize, so the state loop reads fields instead of looking
	/// keys up each frame.
	/// </summary>
	string RoundText;
	string BonusAttackText;
	string SuddenBlockText;
	string TapScreenText;
	string YouLoseText;
	string YouWinText;
	string MatchOverText;
	string BadText;
	string GoodText;
	string GreatText;
	string CriticalText;
	string BlockedText;
	string HealthText;
	
	/// <summary>
	/// Runs before Start, so the slot arrays and Game's state arrays exist before Initialize calls
	/// Reset or Update reads them.
	/// </summary>
	public void Awake ()
	{
		// Picks up the current language only if a Localization instance exists; otherwise loc
		// stays unset until OnLocalize is called with a locale.
		if (Localization.instance != null)
			OnLocalize (Localization.instance);
		
		P1Action = new ActionTypes[3];
		P2Action = new ActionTypes[3];
		
		P1ActionSum = 0;
		
		// Game.ActionState and Game.CounterState hold one resolved entry per slot.
		// GenerateActionState writes them and CheckStates reads them.
		Game.ActionState = new ActionStates[3];
		Game.CounterState = new ActionStates[3];
		Game.BonusState = ActionStates.None;
		
		// The enemy meter starts empty every battle, while the player's meter is only zeroed by
		// Initialize outside later Survival fights.
		Game.Manager.P2Special = 0;
		
		// The countdown starts full, and OldTurns is reset so the round counter is redrawn.
		ActionCounter = MaxActionTime;
		OldTurns = -1;
	}
	
	/// <summary>
	/// Reloads fonts and the cached strings from the given locale.
	/// </summary>
	public void OnLocalize (Localization locale)
	{
		// Unity's bool conversion makes a null or destroyed locale keep the previous loc.
		if (locale)
			loc = locale;
		
		// A result equal to the key itself is treated as having no font override. The font is also
		// left alone when the label already uses a font of that name.
		string newName = loc.Get ("DlgFont");
		
		if (newName != "DlgFont" &&
			P1Name.font.name != newName)
		{
			// Loads a prefab from Resources/Fonts/<name> and takes its UIFont. The dialogue font
			// goes on the two name labels and the general font on the banner and damage labels.
			GameObject fnt = Resources.Load ("Fonts/" + newName) as GameObject;
			P1Name.font = fnt.GetComponent (typeof (UIFont)) as UIFont;
			P2Name.font = fnt.GetComponent (typeof (UIFont)) as UIFont;
		}
		
		newName = loc.Get ("Font");
		
		if (newName != "Font" &&
			BattleText.font.name != newName)
		{
			GameObject fnt = Resources.Load ("Fonts/" + newName) as GameObject;
			BattleText.font = fnt.GetComponent (typeof (UIFont)) as UIFont;
			SmallText.font = fnt.GetComponent (typeof (UIFont)) as UIFont;
			P1DamageType.font = fnt.GetComponent (typeof (UIFont)) as UIFont;
			P2DamageType.font = fnt.GetComponent (typeof (UIFont)) as UIFont;
			P1Damage.font = fnt.GetComponent (typeof (UIFont)) as UIFont;
			P2Damage.font = fnt.GetComponent (typeof (UIFont)) as UIFont;
		}
		
		RoundText = loc.Get ("Round");
		BonusAttackText = loc.Get ("BonusAttack");
		SuddenBlockText = loc.Get ("SuddenBlock");
		TapScreenText = loc.Get ("TapScreen");
		YouLoseText = loc.Get ("YouLose");
		YouWinText = loc.Get ("YouWin");
		MatchOverText = loc.Get ("MatchOver");
		BadText = loc.Get ("Bad");
		GoodText = loc.Get ("Good");
		GreatText = loc.Get ("Great");
		CriticalText = loc.Get ("Critical");
		BlockedText = loc.Get ("Blocked");
		HealthText = loc.Get ("Health");
	}
	
	public void Start ()
	{
		Initialize ();
	}
	
	/// <summary>
	/// Spawns and wires both fighters, resets the round and starts the ready polling. It reads loc,
	/// so OnLocalize must have run first.
	/// </summary>
	public void Initialize ()
	{
		// Guarded so Start and any direct call spawn the fighters only once.
		if (isInitialized) return;
		
		// The scene must hold objects tagged P1Start and P2Start; FindWithTag returns null
		// otherwise and .transform then throws.
		Transform P1Start = GameObject.FindWithTag ("P1Start").transform;
		
		if (Game.Mode == GameModes.Survival)
		{
			// In Survival, health, special, revive health and coins reset only at the first enemy
			// of a node, so damage and coins carry from one fight to the next.
			if (Survival.CurrentNodeProgress == 1)
			{
				Game.Manager.P1Health = Game.Manager.P1.Health;
				Game.Manager.P1Special = 0;
				Game.Manager.P1.ReviveHealth = 0;
				Game.CoinsGained = 0;
			}
			
			Debug.Log ("Attack EXP is " + Game.AttackExpGain);
			Debug.Log ("Coins gained: " + Game.CoinsGained);
		}
		else
		{
			Game.Manager.P1Health = Game.Manager.P1.Health;
			Game.Manager.P1Special = 0;
			Game.Manager.P1.ReviveHealth = 0;
			Game.CoinsGained = 0;
		}
		
		// Foresight is cleared every battle, so Update hides every P2 slot when HideActions is set
		// until something raises it.
		Game.Manager.P1.Foresight = 0;
		
		// Sets the type icon; a type other than the three leaves the sprite unchanged.
		if (Game.Manager.P1.Type == CharacterType.Power)
			P1Type.spriteName = "PowerType";
		else if (Game.Manager.P1.Type == CharacterType.Defense)
			P1Type.spriteName = "DefenseType";
		else if (Game.Manager.P1.Type == CharacterType.Speed)
			P1Type.spriteName = "SpeedType";
		
		// P1 shows its localized Name while P2 uses AltName. Each label is rewritten only when the
		// text differs.
		string newName = loc.Get (Game.Manager.P1.Name);
		
		if (newName != P1Name.text)
			P1Name.text = newName;
		
		P1Portrait.spriteName = Game.Manager.P1.Name + " Hex";
		
		// The prefab comes from Resources/Characters/<Name> and is placed at the start marker with
		// the prefab's own rotation.
		GameObject P1Fighter = Resources.Load ("Characters/" + Game.Manager.P1.Name) as GameObject;
		
		P1 = Instantiate (P1Fighter, P1Start.position, P1Fighter.transform.rotation) as GameObject;
		
		string P1CameraString = null;
		
		// Each side's camera set is chosen by the opponent's useWideCam flag. P1's cameras come
		// from Big Cameras when P2 is wide and from Cameras otherwise, for example Cameras/<Name>
		// P1 Cameras.
		if (Game.Manager.P2.useWideCam)
			P1CameraString = "Big Cameras/" + Game.Manager.P1.Name + " P1 Cameras";
		else
			P1CameraString = "Cameras/" + Game.Manager.P1.Name + " P1 Cameras";
			
		GameObject P1Camera = Resources.Load (P1CameraString) as GameObject;
		P1Camera = Instantiate (P1Camera, P1Camera.transform.position, P1Camera.transform.rotation) as GameObject;
		// Parented to the fighter so the camera rig moves with it.
		P1Camera.transform.parent = P1.transform;
		
		// Hit tags are crossed. Each ToggleObject gets its own side's tag and each HitReaction
		// gets the opponent's, so P1's HitReaction uses P2.
		ToggleObject P1TO = P1.GetComponent (typeof (ToggleObject)) as ToggleObject;
		
		if (P1TO)
			P1TO.SetHitTag ("P1");
		
		P1.tag = "P1";
	
		HitReaction P1HR = P1.GetComponent (typeof (HitReaction)) as HitReaction;
		
		if (P1HR)
			P1HR.hitTag = "P2";
		
		P1Animator = P1.GetComponent (typeof (AnimationController)) as AnimationController;
		
		Transform P2Start = GameObject.FindWithTag ("P2Start").transform;
		
		// P2 starts at full health every battle, including each fight inside a Survival node.
		Game.Manager.P2Health = Game.Manager.P2.Health;
		
		if (Game.Manager.P2.Type == CharacterType.Power)
			P2Type.spriteName = "PowerType";
		else if (Game.Manager.P2.Type == CharacterType.Defense)
			P2Type.spriteName = "DefenseType";
		else if (Game.Manager.P2.Type == CharacterType.Speed)
			P2Type.spriteName = "SpeedType";
		
		newName = loc.Get (Game.Manager.P2.AltName);
		
		if (newName != P2Name.text)
			P2Name.text = newName;
		
		P2Portrait.spriteName = Game.Manager.P2.Name + " Hex";
		
		GameObject P2Fighter = Resources.Load ("Characters/" + Game.Manager.P2.Name) as GameObject;
		
		P2 = Instantiate (P2Fighter, P2Start.position, P2Fighter.transform.rotation) as GameObject;
		
		// Mirrors P2. When its z angle is otherwise 0, a scale of (-1,-1,-1) with z rotation -180
		// flips only local z: a point (1,2,3) scales to (-1,-2,-3) and rotates to (1,2,-3). A
		// prefab whose z scale is not 1 is reset to scale one and a z angle of 0.
		if (P2.transform.localScale.z == 1) {
			P2.transform.localScale = new Vector3 (-1, -1, -1);
			var rotation = P2.transform.rotation;
			var eulerAngles = rotation.eulerAngles;
			eulerAngles.z = -180;
			rotation.eulerAngles = eulerAngles;
			P2.transform.rotation = rotation;
		} else {
			P2.transform.localScale = Vector3.one;
			var rotation = P2.transform.rotation;
			var eulerAngles = rotation.eulerAngles;
			eulerAngles.z = 0;
			rotation.eulerAngles = eulerAngles;
			P2.transform.rotation = rotation;
		}
		
		string P2CameraString = null;
			
		if (Game.Manager.P1.useWideCam)
			P2CameraString = "Big Cameras/" + Game.Manager.P2.Name + " P2 Cameras";
		else
			P2CameraString = "Cameras/" + Game.Manager.P2.Name + " P2 Cameras";
		
		GameObject P2Camera = Resources.Load (P2CameraString) as GameObject;
		P2Camera = Instantiate (P2Camera, P2Camera.transform.position, P2Camera.transform.rotation) as GameObject;
		P2Camera.transform.parent = P2.transform;
		
		ToggleObject P2TO = P2.GetComponent (typeof (ToggleObject)) as ToggleObject;
		
		// P2's ToggleObject is disabled before its hit tag is set; P1's is left enabled.
		if (P2TO) {
			P2TO.Disable ();
			P2TO.SetHitTag ("P2");
		}

		P2.tag = "P2";
		
		HitReaction P2HR = P2.GetComponent (typeof (HitReaction)) as HitReaction;
		
		if (P2HR)
			P2HR.hitTag = "P1";
		
		// An optional RampSwitch on P2 is applied once after spawning.
		RampSwitch P2RS = P2.GetComponent (typeof(RampSwitch)) as RampSwitch;
		
		if (P2RS)
			P2RS.SetRamp ();
		
		P2Animator = P2.GetComponent (typeof (AnimationController)) as AnimationController;
		
		// Reset needs both animators found above, because it calls their Reset.
		Reset ();
		
		BattleState = BattleStates.Start;
		
		// WaitForPlayer is polled every 0.1 s after a 1 s delay. Multiplayer also polls
		// WaitForEnemy at once until both sides are ready.
		InvokeRepeating ("WaitForPlayer", 1, 0.1f);
		
		if (Game.Mode == GameModes.Multiplayer)
			InvokeRepeating ("WaitForEnemy", 0, 0.1f);
		
		// Shows progress as current over total, e.g. 2/5 for the second of five enemies in the
		// node.
		if ((Game.Mode == GameModes.Survival) && SurvivalLabel)
			SurvivalLabel.text = Survival.CurrentNodeProgress + "/" + Survival.Manager.Nodes [Survival.CurrentNodeIndex].EnemyCount;
		
		// The progress widget is active only in Survival.
		if (SurvivalProgress)
			SurvivalProgress.SetActiveRecursively (Game.Mode == GameModes.Survival);
		
		isInitialized = true;
	}
	
	/// <summary>
	/// Polled until the loading flag clears, then marks the player ready and cancels itself. In
	/// single player it also plays the Round 1 banner, computes ExpGain and marks the enemy ready,
	/// so both flags are set at once. In multiplayer the enemy flag comes from OnEnemyReady.
	/// </summary>
	public void WaitForPlayer ()
	{
		if (!PlayerReady)
		{
			if (Game.Manager.isLoading)
				return;
				
			if (Game.Mode == GameModes.Multiplayer)
			{
				
			}
			else
			{
				BattleText.text = RoundText + " 1";
				SmallText.text = string.Empty;
				BattleTextHolder.animation.Play ("BounceInOut");
				
				// ExpGain is 0.5 per player level plus 0.05 per level the enemy is above the
				// player. P1 level 8 against level 10 gives 0.1 + 4 = 4.1; against level 5 it
				// gives -0.15 + 4 = 3.85.
				ExpGain = ((Game.Manager.P2.Level - Game.Manager.P1.Level) * 0.05f) + (Game.Manager.P1.Level * 0.5f);
				
				// Zeroing the bars makes Update see a changed value next frame and redraw both
				// bars and their HP labels.
				P1HealthBar.sliderValue = 0;
				P2HealthBar.sliderValue = 0;
				
				OnEnemyReady ();
			}
			
			PlayerReady = true;
			
			CancelInvoke ("WaitForPlayer");
		}
	}
	
	/// <summary>
	/// Multiplayer counterpart of the single-player intro. It does nothing until both ready flags
	/// are set, then shows Round 1, sets ExpGain, zeroes the bars and cancels its own polling.
	/// </summary>
	public void WaitForEnemy ()
	{
		if (!EnemyReady && !PlayerReady)
			return;
		
		if (!PlayerReady || !EnemyReady)
			return;
		
		BattleText.text = RoundText + " 1";
		SmallText.text = string.Empty;
		BattleTextHolder.animation.Play ("BounceInOut");
		
		ExpGain = ((Game.Manager.P2.Level - Game.Manager.P1.Level) * 0.05f) + (Game.Manager.P1.Level * 0.5f);
		
		P1HealthBar.sliderValue = 0;
		P2HealthBar.sliderValue = 0;
		
		CancelInvoke ("WaitForEnemy");
	}
	
	/// <summary>
	/// Marks the opponent ready; WaitForPlayer calls it in single player.
	/// </summary>
	public void OnEnemyReady ()
	{
		EnemyReady = true;
	}
	
	/// <summary>
	/// Clears one round's choices: slot and state arrays, animator state, all indexes, the bonus
	/// tally, the AI's special decision and the countdown. Called by Initialize and by the EndTurn
	/// step; Turns is left alone.
	/// </summary>
	public void Reset ()
	{
		P1Action = new ActionTypes[3];
		P2Action = new ActionTypes[3];
	
		Game.ActionState = new ActionStates[3];
		Game.CounterState = new ActionStates[3];
		
		P1Animator.Reset ();
		P2Animator.Reset ();
		
		ActionIndex = 0;
		EnemyIndex = 0;
		
		ActionStateIndex = 0;
		
		P1ActionSum = 0;
		
		Game.BonusState = ActionStates.None;
		
		// Lets GenerateAction roll for an opening special again in the new round.
		SpecialCheck = false;
		
		ActionCounter = MaxActionTime;
	}
	
	/// <summary>
	/// Redraws the HUD from current values every frame, starts one CheckStates step, and in
	/// multiplayer drives the post-Special auto fill and the disconnect check.
	/// </summary>
	public void Update ()
	{
		// Mathf.InverseLerp returns 0 when the maximum is 0, so a zero max health shows an empty
		// bar.
		float HealthVal = Mathf.InverseLerp (0, Game.Manager.P1.Health, Game.Manager.P1Health);
		
		if (HealthVal != P1HealthBar.sliderValue)
		{
			P1HealthBar.sliderValue = HealthVal;
			P1HP.text = "HP: " + Mathf.Ceil (Game.Manager.P1Health);
		}
		
		if (Game.Manager.P1Special > 0)
		{
			P1SpecialBar.spriteName = "P1Special" + Game.Manager.P1Special;
			P1SpecialBar.enabled = true;
		}
		else
			P1SpecialBar.enabled = false;
		
		HealthVal = Mathf.InverseLerp (0, Game.Manager.P2.Health, Game.Manager.P2Health);
				
		if (HealthVal != P2HealthBar.sliderValue)
		{
			P2HealthBar.sliderValue = HealthVal;
			P2HP.text = "HP: " + Mathf.Ceil (Game.Manager.P2Health);
		}
		
		if (Game.Manager.P2Special > 0)
		{
			P2SpecialBar.spriteName = "P2Special" + Game.Manager.P2Special;
			P2SpecialBar.enabled = true;
		}
		else
			P2SpecialBar.enabled = false;
		
		if (Turns != OldTurns)
		{
			TurnCounter.text = string.Format ("{0:00}", Turns);
			OldTurns = Turns;
		}
		
		BtnPause.enabled = BattleState == BattleStates.Select && Game.Mode != GameModes.Multiplayer;
		
		// Outside Select the action menu is hidden. Inside Select it is re-shown only while P1's
		// third slot is empty, so it stays hidden after the last choice until Reset clears the
		// slots.
		if (BattleState != BattleStates.Select)
		{
			if (ActionParent.active)
				ActionParent.SetActiveRecursively (false);
		}
		else if (!ActionParent.active && P1Action[2] == ActionTypes.None)
			ActionParent.SetActiveRecursively (true);
		
		// After a multiplayer Special the remaining slots fill themselves, so the menu is kept
		// hidden.
		if (Game.Mode == GameModes.Multiplayer && P1Action[0] == ActionTypes.Special)
			ActionParent.SetActiveRecursively (false);
		
		// ActionIndex 0 means no slot is chosen yet, so a special can only open a round.
		SpecialButton.gameObject.active = BattleState == BattleStates.Select && Game.Manager.P1Special == 3 && ActionIndex == 0;
		EnemySpecial.gameObject.active = BattleState == BattleStates.Select && Game.Manager.P2Special == 3 && ActionIndex == 0;

		// Redraws all three slots on both sides each frame from the action arrays; a slot holding
		// None has its sprites disabled.
		for (var i = 0; i < 3; i++)
		{
			// Player 1 Action Slots
			P1ActionSlotBG[i].enabled = P1Action[i] != ActionTypes.None;
			P1ActionSlotFG[i].enabled = P1Action[i] != ActionTypes.None;
			
			P2ActionSlotBG[i].enabled = P2Action[i] != ActionTypes.None;
			P2ActionSlotFG[i].enabled = P2Action[i] != ActionTypes.None;

			switch (P1Action[i]) {
			case ActionTypes.Attack:
				P1ActionSlotBG[i].spriteName = "AttackSlotBG";
				P1ActionSlotFG[i].spriteName = "IconChargeAttack";
				break;
			case ActionTypes.FastAttack:
				P1ActionSlotBG[i].spriteName = "AttackSlotBG";
				P1ActionSlotFG[i].spriteName = "IconFastAttack";
				break;
			case ActionTypes.ChargeAttack:
				P1ActionSlotBG[i].spriteName = "AttackSlotBG";
				P1ActionSlotFG[i].spriteName = "IconNormalAttack";
				break;
			case ActionTypes.Defend:
				P1ActionSlotBG[i].spriteName = "DefenseSlotBG";
				P1ActionSlotFG[i].spriteName = "IconBlock";
				break;
			case ActionTypes.Taunt:
				P1ActionSlotBG[i].spriteName = "DefenseSlotBG";
				P1ActionSlotFG[i].spriteName = "IconTaunt";
				break;
			case ActionTypes.Counter:
				P1ActionSlotBG[i].spriteName = "DefenseSlotBG";
				P1ActionSlotFG[i].spriteName = "IconCounter";
				break;
			case ActionTypes.Break:
				P1ActionSlotBG[i].spriteName = "BreakSlotBG";
				P1ActionSlotFG[i].spriteName = "IconBreak";
				break;
			case ActionTypes.DamageBreak:
				P1ActionSlotBG[i].spriteName = "BreakSlotBG";
				P1ActionSlotFG[i].spriteName = "IconDamageBreak";
				break;
			case ActionTypes.HealthBreak:
				P1ActionSlotBG[i].spriteName = "BreakSlotBG";
				P1ActionSlotFG[i].spriteName = "IconHealthBreak";
				break;
			case ActionTypes.Special:
				P1ActionSlotBG[i].spriteName = "SpecialSlotBG";
				P1ActionSlotFG[i].spriteName = "SpecialSlotFG";
				break;
			}
			
			// Resizes the sprite to its atlas size after the sprite name changes.
			P1ActionSlotFG[i].MakePixelPerfect ();
			
			// Foresight n reveals P2's first n slots. With Foresight 1 slot 0 is shown and slots 1
			// and 2 stay hidden; with 0 every slot stays hidden.
			bool hidden = HideActions;
			
			if (hidden && Game.Manager.P1.Foresight > 0)
				hidden = i >= Game.Manager.P1.Foresight;
			
			// Player 2 Action Slots
			switch (P2Action[i]) {
			case ActionTypes.Attack:
				// Masking applies only during Select; once slots start resolving, the real icons
				// appear.
				P2ActionSlotBG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotBG" : "AttackSlotBG";
				P2ActionSlotFG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotFG" : "IconChargeAttack";
				break;
			case ActionTypes.FastAttack:
				P2ActionSlotBG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotBG" : "AttackSlotBG";
				P2ActionSlotFG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotFG" : "IconFastAttack";
				break;
			case ActionTypes.ChargeAttack:
				P2ActionSlotBG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotBG" : "AttackSlotBG";
				P2ActionSlotFG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotFG" : "IconNormalAttack";
				break;
			case ActionTypes.Defend:
				P2ActionSlotBG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotBG" : "DefenseSlotBG";
				P2ActionSlotFG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotFG" : "IconBlock";
				break;
			case ActionTypes.Taunt:
				P2ActionSlotBG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotBG" : "DefenseSlotBG";
				P2ActionSlotFG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotFG" : "IconTaunt";
				break;
			case ActionTypes.Counter:
				P2ActionSlotBG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotBG" : "DefenseSlotBG";
				P2ActionSlotFG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotFG" : "IconCounter";
				break;
			case ActionTypes.Break:
				P2ActionSlotBG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotBG" : "BreakSlotBG";
				P2ActionSlotFG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotFG" : "IconBreak";
				break;
			case ActionTypes.DamageBreak:
				P2ActionSlotBG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotBG" : "BreakSlotBG";
				P2ActionSlotFG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotFG" : "IconDamageBreak";
				break;
			case ActionTypes.HealthBreak:
				P2ActionSlotBG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotBG" : "BreakSlotBG";
				P2ActionSlotFG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotFG" : "IconHealthBreak";
				break;
			case ActionTypes.Special:
				P2ActionSlotBG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotBG" : "SpecialSlotBG";
				P2ActionSlotFG[i].spriteName = (hidden && BattleState == BattleStates.Select) ? "HiddenSlotFG" : "SpecialSlotFG";
				break;
			}
			
			P2ActionSlotFG[i].MakePixelPerfect ();
		}
		
		// A new CheckStates coroutine starts every frame. Its branches finish inside this call
		// unless they reach the WaitForSeconds in Revive, so most states advance by one check per
		// frame.
		StartCoroutine (CheckStates ());
        
        // Online, a round opened with a Special fills its remaining player slots with Special one
        // at a time, and losing the connection forces End.
        if (Game.Mode == GameModes.Multiplayer)
            if (Game.isConnected)
            {
                // Fires only while the current player slot is still empty.
                if (P1Action[0] == ActionTypes.Special && EnemyIndex <= 2 && P1Action[ActionIndex] == ActionTypes.None)
                {
                    if (specialCounter > specialTiming)
                    {
                        StartCoroutine(AddAction(ActionTypes.Special));
                        // The next addition comes 1 to 3 s later. A Random.value of 0.5 gives a 2
                        // s gap, after which specialCounter, advanced by frame time, passes
                        // specialTiming.
                        specialTiming = Time.time + (1f + Random.value * 2f);
                        specialCounter = Time.time;
                    }
                    else
                        specialCounter += Time.deltaTime;
                }
            }
            else
            {
                BattleState = BattleStates.End;
            }
	}
	
	/// <summary>
	/// Forces the End state, where CheckStates treats a battle with neither side at zero health as
	/// disconnected.
	/// </summary>
	public void OnRemoteEnd ()
	{
		if (BattleState != BattleStates.End)
			BattleState = BattleStates.End;
	}
	
	/// <summary>
	/// Performs one step of the state machine per call. Select keeps enemy slots filled; Action and
	/// Counter play the current slot's first move and reply; Bonus plays the tap reward; Revive
	/// restores a knocked-out fighter; EndTurn starts the next round; End plays the result.
	/// Animated steps wait until both controllers report isDone, then apply special gains and
	/// choose the next state.
	/// </summary>
	public IEnumerator CheckStates ()
	{
		int attackNumber;
		
		// Parameters for the Battle Ended report.
		var para = new Hashtable ();
		
		switch (BattleState)
		{
		case BattleStates.Select:
			// With AutoGenerate in single player, the enemy's slot at the player's current index
			// is generated whenever it is empty, so the AI picks each slot before the player's
			// choice for it resolves.
			if (P2Action[ActionIndex] == ActionTypes.None && AutoGenerate && Game.Mode != GameModes.Multiplayer)
				GenerateAction ();
				
			// Every slot colour plays forward during Select.
			for (int i = 0; i <= 2; i++)
			{
				P1ActionSlotBGColor[i].Play (true);
				P1ActionSlotFGColor[i].Play (true);
				
				P2ActionSlotBGColor[i].Play (true);
				P2ActionSlotFGColor[i].Play (true);
			}
			break;
		case BattleStates.End:
			// ApplyDamage clamps health at 0, so an exact comparison finds the loser. Each block
			// waits until that fighter's animation has stopped.
			if (Game.Manager.P1Health == 0)
			{
				if (!P1Animator.isAnimating)
				{
					para.Clear ();
					para.Add ("result", "lost");
					para.Add ("enemy", Game.Manager.P2.Name);
					para.Add ("player", Game.Manager.P1.Name);
					para.Add ("multiplayer", Game.Mode == GameModes.Multiplayer);
					
					// Reports the outcome with enemy, player and multiplayer fields.
					Muneris.AppEvent.AppEvents.Report ("Battle Ended", para);
					
					if (Game.Mode == GameModes.Arcade)
					{
						// Arcade counts finished battles in PlayerPrefs before asking for a
						// rating.
						PlayerPrefs.SetInt ("BattlesCompleted", PlayerPrefs.GetInt ("BattlesCompleted", 0) + 1);
						Game.RequestRating (false);
					}
					
					// A fighter with revive health is dazed and restored in Revive instead of
					// losing.
					if (Game.Manager.P1.ReviveHealth > 0)
					{
						P1Animator.PlayGroup (AnimGroup.Dazed);
						BattleState = BattleStates.Revive;
					}
					else
					{
						P1Animator.PlayGroup (AnimGroup.Faint);
						HasWon = false;
						BattleText.text = YouLoseText;
						SmallText.text = string.Empty;
						BattleTextHolder.animation.Play ("BounceInOut");
					}
				}
			}
			else if (Game.Manager.P2Health == 0)
			{
				if (!P2Animator.isAnimating)
				{
					para.Clear ();
					para.Add ("result", "win");
					para.Add ("enemy", Game.Manager.P2.Name);
					para.Add ("player", Game.Manager.P1.Name);
					para.Add ("multiplayer", Game.Mode == GameModes.Multiplayer);
					
					Muneris.AppEvent.AppEvents.Report ("Battle Ended", para);
					
					if (Game.Mode == GameModes.Arcade)
					{
						PlayerPrefs.SetInt ("BattlesCompleted", PlayerPrefs.GetInt ("BattlesCompleted", 0) + 1);
						Game.RequestRating (false);
					}
					
					if (Game.Manager.P2.ReviveHealth > 0)
					{
						P2Animator.PlayGroup (AnimGroup.Dazed);
						BattleState = BattleStates.Revive;
					}
					else
					{
						P2Animator.PlayGroup (AnimGroup.Faint);
						HasWon = true;
						BattleText.text = YouWinText;
						SmallText.text = string.Empty;
						BattleTextHolder.animation.Play ("BounceInOut");
					}
				}
			}
			else
			{
				// A fight ended while a slot plays never reaches Reset, so a fighter done with its
				// part of the slot counts as free.
				if (!P1Animator.isAnimating || !P2Animator.isAnimating || P1Animator.isDone || P2Animator.isDone)
				{
					para.Clear ();
					para.Add ("result", "disconnected");
					para.Add ("enemy", Game.Manager.P2.Name);
					para.Add ("player", Game.Manager.P1.Name);
					para.Add ("multiplayer", Game.Mode == GameModes.Multiplayer);
					
					Muneris.AppEvent.AppEvents.Report ("Battle Ended", para);
					
					P1Animator.PlayGroup (AnimGroup.Dazed);
					P2Animator.PlayGroup (AnimGroup.Dazed);
					HasWon = false;
					BattleText.text = MatchOverText;
					SmallText.text = string.Empty;
					BattleTextHolder.animation.Play ("BounceInOut");
				}
			}
			break;
		// Waits for the knocked-out fighter's Dazed animation; while it plays, this coroutine
		// waits 2 s and clears isAnimating so a later frame can proceed. Revive health is spent in
		// one use: it becomes current health and is zeroed, so a second knockout ends the battle.
		case BattleStates.Revive:
			if (Game.Manager.P1Health == 0)
			{
				if (!P1Animator.isAnimating)
				{
					// Shows the restored amount in green NGUI colour markup, e.g. +30.
					BattleController.Manager.P1DamageType.text = HealthText;
					BattleController.Manager.P1Damage.text = "[00FF00]+" + Game.Manager.P1.ReviveHealth + "[-]";
					BattleController.Manager.P1DamageIndicator.animation.Play ("LeftDamageInOut");
					
					Game.Manager.P1Health = Game.Manager.P1.ReviveHealth;
					Game.Manager.P1.ReviveHealth = 0;
					
					P1Animator.PlayGroup (AnimGroup.Charge);
					// A revived player starts a fresh round through EndTurn.
					BattleState = BattleStates.EndTurn;
				}
				else
				{
					yield return new WaitForSeconds (2);
					
					P1Animator.isAnimating = false;
				}
			}
			else if (Game.Manager.P2Health == 0)
			{
				if (!P2Animator.isAnimating)
				{
					BattleController.Manager.P2DamageType.text = HealthText;
					BattleController.Manager.P2Damage.text = "[00FF00]+" + Game.Manager.P2.ReviveHealth + "[-]";
					BattleController.Manager.P2DamageIndicator.animation.Play ("RightDamageInOut");
					
					Game.Manager.P2Health = Game.Manager.P2.ReviveHealth;
					Game.Manager.P2.ReviveHealth = 0;
					
					P2Animator.PlayGroup (AnimGroup.Charge);
					// A revived enemy returns to Action at the unchanged ActionStateIndex.
					BattleState = BattleStates.Action;
				}
				else
				{
					yield return new WaitForSeconds (2);
					
					P2Animator.isAnimating = false;
				}
			}
			break;
		// Returns to the main camera, clears the round, increments Turns and shows the round
		// banner, e.g. Round 2 after the first round, then opens Select.
		case BattleStates.EndTurn:
			CameraController.Manager.OpenMain ();
			
			Reset ();
			
			Turns++;
			
			BattleText.text = RoundText + " " + Turns;
			SmallText.text = string.Empty;
			BattleTextHolder.animation.Play ("BounceInOut");
			
			BattleState = BattleStates.Select;
			break;
		// Plays the reward chosen by OnScreenTap or by OnStateEnd when the chance lapsed. With a
		// tally of 3 a tap gives P1Attack and a lapse P2Defend; at -3 a tap gives P1Defend and a
		// lapse P2Attack. ApplyDamage skips its per-action modifiers while in this state.
		case BattleStates.Bonus:
			if (!P1Animator.isAnimating)
			{
				switch (Game.BonusState)
				{
					case ActionStates.P1Attack:
						attackNumber = 1;
						CameraController.Manager.OnCamera (attackNumber, 1);
						P1Animator.PlayGroup ((AnimGroup)attackNumber + 1);
						// Bonus hits use the plain Attack stat.
						Game.P2DamageTaken = Game.Manager.P1.Attack;
						break;
					case ActionStates.P1FastAttack:
						attackNumber = 2;
						CameraController.Manager.OnCamera (attackNumber, 1);
						P1Animator.PlayGroup ((AnimGroup)attackNumber + 1);
						Game.P2DamageTaken = Game.Manager.P1.Attack;
						break;
					case ActionStates.P1ChargeAttack:
						attackNumber = 3;
						CameraController.Manager.OnCamera (attackNumber, 1);
						P1Animator.PlayGroup ((AnimGroup)attackNumber + 1);
						Game.P2DamageTaken = Game.Manager.P1.Attack;
						break;
					case ActionStates.P2Attack:
						P1Animator.PlayGroup (AnimGroup.Idle);
						Game.P1DamageTaken = Game.Manager.P2.Attack;
						break;
					case ActionStates.P2FastAttack:
						P1Animator.PlayGroup (AnimGroup.Idle);
						Game.P1DamageTaken = Game.Manager.P2.Attack;
						break;
					case ActionStates.P2ChargeAttack:
						P1Animator.PlayGroup (AnimGroup.Idle);
						Game.P1DamageTaken = Game.Manager.P2.Attack;
						break;
					
					case ActionStates.P1Defend:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Block);
						// P1 blocks P2's Attack1 and gains one special point; no damage is set, so
						// ApplyDamage reports a block.
						Game.P1SpecialGained = 1;
						break;
					case ActionStates.P2Defend:
						CameraController.Manager.OpenMain ();
						// Random.Range with ints gives 2, 3 or 4. These are the same values the
						// attack cases reach through attackNumber + 1.
						P1Animator.PlayGroup ((AnimGroup)Random.Range (2, 5));
						Game.P2SpecialGained = 1;
					break;
				}
			}
			
			if (!P2Animator.isAnimating)
			{
				switch (Game.BonusState)
				{
					case ActionStates.P1Attack:
						P2Animator.PlayGroup (AnimGroup.Idle);
						break;
					case ActionStates.P1FastAttack:
						P2Animator.PlayGroup (AnimGroup.Idle);
						break;
					case ActionStates.P1ChargeAttack:
						P2Animator.PlayGroup (AnimGroup.Idle);
						break;
					case ActionStates.P2Attack:
						attackNumber = 1;
						CameraController.Manager.OnCamera (attackNumber, 2);
						P2Animator.PlayGroup ((AnimGroup)attackNumber + 1);
						break;
					case ActionStates.P2FastAttack:
						attackNumber = 2;
						CameraController.Manager.OnCamera (attackNumber, 2);
						P2Animator.PlayGroup ((AnimGroup)attackNumber + 1);
						break;
					case ActionStates.P2ChargeAttack:
						attackNumber = 3;
						CameraController.Manager.OnCamera (attackNumber, 2);
						P2Animator.PlayGroup ((AnimGroup)attackNumber + 1);
						break;
					
					case ActionStates.P1Defend:
						P2Animator.PlayGroup (AnimGroup.Attack1);
						break;
					case ActionStates.P2Defend:
						P2Animator.PlayGroup (AnimGroup.Block);
						break;
				}
			}
			
			// Both sides done: bank special gains, then end the battle or the round. A bonus never
			// leads to another slot.
			if (P1Animator.isDone && P2Animator.isDone)
			{
				ApplySpecial ();
				
				if (Game.Manager.P1Health == 0 || Game.Manager.P2Health == 0)
				{
					CameraController.Manager.OpenMain ();
					BattleState = BattleStates.End;
				}
				else
					BattleState = BattleStates.EndTurn;
				
				P1Animator.Reset ();
				P2Animator.Reset ();
			}
			else
			{
				if (P1Animator.isDone && (P2Animator.CurrentAnim == AnimGroup.BlockFlinch || P2Animator.CurrentAnim == AnimGroup.Block))
					P2Animator.PlayGroup (AnimGroup.BlockToIdle);
				else if (P1Animator.isDone && (P2Animator.CurrentAnim == AnimGroup.FallFlinch || P2Animator.CurrentAnim == AnimGroup.Fall))
					P2Animator.PlayGroup (AnimGroup.StandUp);
					
				else if (P2Animator.isDone && (P1Animator.CurrentAnim == AnimGroup.BlockFlinch || P1Animator.CurrentAnim == AnimGroup.Block))
					P1Animator.PlayGroup (AnimGroup.BlockToIdle);
				else if (P2Animator.isDone && (P1Animator.CurrentAnim == AnimGroup.FallFlinch || P1Animator.CurrentAnim == AnimGroup.Fall))
					P1Animator.PlayGroup (AnimGroup.StandUp);
			}
			break;
		// Plays Game.ActionState for the current slot. Each side's switch runs only while that
		// animator is idle.
		case BattleStates.Action:
			if (!P1Animator.isAnimating)
			{
				int c;
				
				// Highlighting: a special lights its user's whole row and dims the opponent's, a
				// DefendSpecial lights both rows, and any other move lights only the current
				// column. Play(true) runs a tween forward and Play(false) backward.
				if (Game.ActionState[ActionStateIndex] == ActionStates.P1Special)
				{
					for (c = 0; c <= 2; c++)
					{
						P1ActionSlotFGColor[c].Play (true);
						P2ActionSlotBGColor[c].Play (false);
						P2ActionSlotFGColor[c].Play (false);
						
						P1ActionSlotBGColor[c].Play (true);
					}
				}
				else if (Game.ActionState[ActionStateIndex] == ActionStates.P2Special)
				{
					for (c = 0; c <= 2; c++)
					{
						P2ActionSlotFGColor[c].Play (true);
						P1ActionSlotBGColor[c].Play (false);
						P1ActionSlotFGColor[c].Play (false);
						
						P2ActionSlotBGColor[c].Play (true);
					}
				}
				else if (Game.ActionState[ActionStateIndex] == ActionStates.P1DefendSpecial || Game.ActionState[ActionStateIndex] == ActionStates.P2DefendSpecial)
				{
					for (c = 0; c <= 2; c++)
					{
						P2ActionSlotFGColor[c].Play (true);
						P1ActionSlotBGColor[c].Play (true);
						P1ActionSlotFGColor[c].Play (true);
						
						P2ActionSlotBGColor[c].Play (true);
					}
				}
				else
				{
					// With ActionStateIndex 1, column 1 plays forward and columns 0 and 2 play
					// backward.
					for (c = 0; c <= 2; c++)
					{
						P1ActionSlotFGColor[c].Play (c == ActionStateIndex);
						P2ActionSlotBGColor[c].Play (c == ActionStateIndex);
						P2ActionSlotFGColor[c].Play (c == ActionStateIndex);
						
						P1ActionSlotBGColor[c].Play (c == ActionStateIndex);
					}
				}
				
				// Damage set here waits in Game.P1DamageTaken or Game.P2DamageTaken for
				// ApplyDamage, which applies and clears it. Experience is pooled on Game for
				// AllocateExp.
				switch (Game.ActionState[ActionStateIndex])
				{
					case ActionStates.P1Attack:
						attackNumber = 1;
						CameraController.Manager.OnCamera (attackNumber, 1);
						// Casting attackNumber + 1 assumes the attack animation groups follow each
						// other, so 1..3 map to successive attack animations. The camera index
						// uses the same number.
						P1Animator.PlayGroup ((AnimGroup)attackNumber + 1);
						Game.P2DamageTaken = Game.Manager.P1.Attack;
						Game.AttackExpGain += ExpGain;
						break;
					case ActionStates.P1FastAttack:
						attackNumber = 2;
						CameraController.Manager.OnCamera (attackNumber, 1);
						P1Animator.PlayGroup ((AnimGroup)attackNumber + 1);
						Game.P2DamageTaken = Game.Manager.P1.Attack;
						Game.AttackExpGain += ExpGain;
						break;
					case ActionStates.P1ChargeAttack:
						attackNumber = 3;
						CameraController.Manager.OnCamera (attackNumber, 1);
						P1Animator.PlayGroup ((AnimGroup)attackNumber + 1);
						Game.P2DamageTaken = Game.Manager.P1.Attack;
						Game.AttackExpGain += ExpGain;
						break;
					
					case ActionStates.P1Defend:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Block);
						Game.P1SpecialGained = 1;
						Game.DefenseExpGain += ExpGain;
						break;
					case ActionStates.P1Counter:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Block);
						Game.DefenseExpGain += ExpGain;
						break;
					case ActionStates.P1DefendSpecial:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Block);
						Game.P1SpecialGained = 3;
						// A DefendSpecial earns three times the usual defence experience and three
						// special points.
						Game.DefenseExpGain += (ExpGain * 3);
						break;
					
					case ActionStates.P1Throw:
						CameraController.Manager.OnCamera (4, 1);
						P1Animator.PlayGroup (AnimGroup.Throw);
						Game.P2DamageTaken = Game.Manager.P1.Throw;
						Game.BreakExpGain += ExpGain;
						break;
					case ActionStates.P1Special:
						CameraController.Manager.OnCamera (5, 1);
						P1Animator.PlayGroup (AnimGroup.Special);
						// A special deals four times the user's Defense before modifiers, e.g. 12
						// Defense gives 48.
						Game.P2DamageTaken = Game.Manager.P1.Defense * 4;
						break;
					
					case ActionStates.P1Taunt:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Charge);
						// A taunt grants two special points, banked by ApplySpecial when the slot
						// ends.
						Game.P1SpecialGained = 2;
						break;
					
					case ActionStates.P2Attack:
						P1Animator.PlayGroup (AnimGroup.Idle);
						Game.P1DamageTaken = Game.Manager.P2.Attack;
						break;
					case ActionStates.P2FastAttack:
						P1Animator.PlayGroup (AnimGroup.Idle);
						Game.P1DamageTaken = Game.Manager.P2.Attack;
						break;
					case ActionStates.P2ChargeAttack:
						P1Animator.PlayGroup (AnimGroup.Idle);
						Game.P1DamageTaken = Game.Manager.P2.Attack;
						break;
					
					case ActionStates.P2Defend:
						CameraController.Manager.OpenMain ();
						// When P2 defends, P1 plays Attack1 into the block and P2 gains the
						// special point.
						P1Animator.PlayGroup (AnimGroup.Attack1);
						Game.P2SpecialGained = 1;
						break;
					case ActionStates.P2Counter:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Attack1);
						break;
					case ActionStates.P2DefendSpecial:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Special);
						Game.P2SpecialGained = 3;
						break;
					
					// P2's throw uses camera 4 from P2's side while P1 stays idle; P2's own
					// animation comes from the second switch.
					case ActionStates.P2Throw:
						CameraController.Manager.OnCamera (4, 2);
						P1Animator.PlayGroup (AnimGroup.Idle);
						Game.P1DamageTaken = Game.Manager.P2.Throw;
						break;
					case ActionStates.P2Special:
						CameraController.Manager.OnCamera (5, 2);
						P1Animator.PlayGroup (AnimGroup.Idle);
						Game.P1DamageTaken = Game.Manager.P2.Defense * 4;
						break;
					
					case ActionStates.P2Taunt:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Idle);
						Game.P2SpecialGained = 2;
						break;
					
					case ActionStates.Skip:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Idle);
						break;
				}
			}
			
			// P2's half of the same slot, started only while P2 is idle.
			if (!P2Animator.isAnimating)
			{
				switch (Game.ActionState[ActionStateIndex])
				{
					case ActionStates.P1Attack:
						P2Animator.PlayGroup (AnimGroup.Idle);
					break;
					case ActionStates.P1FastAttack:
						P2Animator.PlayGroup (AnimGroup.Idle);
					break;
					case ActionStates.P1ChargeAttack:
						P2Animator.PlayGroup (AnimGroup.Idle);
					break;
					
					case ActionStates.P1Defend:
						P2Animator.PlayGroup (AnimGroup.Attack1);
					break;
					case ActionStates.P1Counter:
						P2Animator.PlayGroup (AnimGroup.Attack1);
					break;
					case ActionStates.P1DefendSpecial:
						P2Animator.PlayGroup (AnimGroup.Special);
					break;
					
					case ActionStates.P1Throw:
						P2Animator.PlayGroup (AnimGroup.Idle);
					break;
					case ActionStates.P1Special:
						P2Animator.PlayGroup (AnimGroup.Idle);
					break;
					
					case ActionStates.P1Taunt:
						P2Animator.PlayGroup (AnimGroup.Idle);
					break;
					
					case ActionStates.P2Attack:
						attackNumber = 1;
						CameraController.Manager.OnCamera (attackNumber, 2);
						P2Animator.PlayGroup ((AnimGroup)attackNumber + 1);
					break;
					case ActionStates.P2FastAttack:
						attackNumber = 2;
						CameraController.Manager.OnCamera (attackNumber, 2);
						P2Animator.PlayGroup ((AnimGroup)attackNumber + 1);
					break;
					case ActionStates.P2ChargeAttack:
						attackNumber = 3;
						CameraController.Manager.OnCamera (attackNumber, 2);
						P2Animator.PlayGroup ((AnimGroup)attackNumber + 1);
					break;
					
					case ActionStates.P2Defend:
						P2Animator.PlayGroup (AnimGroup.Block);
					break;
					case ActionStates.P2Counter:
						P2Animator.PlayGroup (AnimGroup.Block);
					break;
					case ActionStates.P2DefendSpecial:
						P2Animator.PlayGroup (AnimGroup.Block);
					break;
					
					case ActionStates.P2Throw:
						P2Animator.PlayGroup (AnimGroup.Throw);
					break;
					case ActionStates.P2Special:
						P2Animator.PlayGroup (AnimGroup.Special);
					break;
					
					case ActionStates.P2Taunt:
						P2Animator.PlayGroup (AnimGroup.Charge);
					break;
					
					case ActionStates.Skip:
						P2Animator.PlayGroup (AnimGroup.Idle);
					break;
				}
			}
			
			// After both sides finish: bank special gains, then pick the next state. A knockout
			// goes to End, a pending reply to Counter, any special form ends the round, otherwise
			// the next slot plays; after slot 2 a tally of +3 or -3 outside multiplayer opens a
			// bonus chance.
			if (P1Animator.isDone && P2Animator.isDone)
			{
				ApplySpecial ();
				
				if (Game.Manager.P1Health <= 0)
				{
					CameraController.Manager.OpenMain ();
					BattleState = BattleStates.End;
				}
				else if (Game.Manager.P2Health <= 0)
				{
					CameraController.Manager.OpenMain ();
					BattleState = BattleStates.End;
				}
				else if (Game.CounterState[ActionStateIndex] != ActionStates.None)
				{
					BattleState = BattleStates.Counter;
				}
				else if (Game.ActionState[ActionStateIndex] == ActionStates.P1Special || Game.ActionState[ActionStateIndex] == ActionStates.P2Special || Game.ActionState[ActionStateIndex] == ActionStates.P1DefendSpecial || Game.ActionState[ActionStateIndex] == ActionStates.P2DefendSpecial)
					BattleState = BattleStates.EndTurn;
				else if (ActionStateIndex < 2)
					ActionStateIndex++;
				else if (Game.Mode != GameModes.Multiplayer && P1ActionSum == 3 && enableBonus)
				{
					// Bonus Attack: P2 is dazed and the screen button waits for a tap.
					BtnScreen.enabled = true;
					P2Animator.PlayGroup (AnimGroup.Dazed);
					BattleText.text = BonusAttackText;
					SmallText.text = TapScreenText;
					BattleTextHolder.animation.Play ("BounceInOut");
					BattleState = BattleStates.BonusChance;
				}
				else if (Game.Mode != GameModes.Multiplayer && P1ActionSum == -3 && enableBonus)
				{
					// Sudden Block: P1 is dazed while the screen button waits for a tap.
					BtnScreen.enabled = true;
					BattleText.text = SuddenBlockText;
					SmallText.text = TapScreenText;
					BattleTextHolder.animation.Play ("BounceInOut");
					BattleState = BattleStates.BonusChance;
					P1Animator.PlayGroup (AnimGroup.Dazed);
				}
				else
					BattleState = BattleStates.EndTurn;
				
				// Both animators are cleared so the next slot's checks start from idle.
				P1Animator.Reset ();
				P2Animator.Reset ();
			}
			else
			{
				if (P1Animator.isDone && (P2Animator.CurrentAnim == AnimGroup.BlockFlinch || P2Animator.CurrentAnim == AnimGroup.Block))
					P2Animator.PlayGroup (AnimGroup.BlockToIdle);
				else if (P1Animator.isDone && (P2Animator.CurrentAnim == AnimGroup.FallFlinch || P2Animator.CurrentAnim == AnimGroup.Fall))
					P2Animator.PlayGroup (AnimGroup.StandUp);
					
				else if (P2Animator.isDone && (P1Animator.CurrentAnim == AnimGroup.BlockFlinch || P1Animator.CurrentAnim == AnimGroup.Block))
					P1Animator.PlayGroup (AnimGroup.BlockToIdle);
				else if (P2Animator.isDone && (P1Animator.CurrentAnim == AnimGroup.FallFlinch || P1Animator.CurrentAnim == AnimGroup.Fall))
					P1Animator.PlayGroup (AnimGroup.StandUp);
			}
			break;
		
		// Plays Game.CounterState, the reply for the slot whose first move just finished, with the
		// same highlighting and damage rules as Action.
		case BattleStates.Counter:
			if (!P1Animator.isAnimating)
			{
				int c;
				
				if (Game.CounterState[ActionStateIndex] == ActionStates.P1Special)
				{
					for (c = 0; c <= 2; c++)
					{
						P1ActionSlotFGColor[c].Play (true);
						P2ActionSlotBGColor[c].Play (false);
						P2ActionSlotFGColor[c].Play (false);
						
						P1ActionSlotBGColor[c].Play (true);
					}
				}
				else if (Game.CounterState[ActionStateIndex] == ActionStates.P2Special)
				{
					for (c = 0; c <= 2; c++)
					{
						P2ActionSlotFGColor[c].Play (true);
						P1ActionSlotBGColor[c].Play (false);
						P1ActionSlotFGColor[c].Play (false);
						
						P2ActionSlotBGColor[c].Play (true);
					}
				}
				else
				{
					for (c = 0; c <= 2; c++)
					{
						P1ActionSlotFGColor[c].Play (c == ActionStateIndex);
						P2ActionSlotBGColor[c].Play (c == ActionStateIndex);
						P2ActionSlotFGColor[c].Play (c == ActionStateIndex);
						
						P1ActionSlotBGColor[c].Play (c == ActionStateIndex);
					}
				}
				
				switch (Game.CounterState[ActionStateIndex])
				{
					case ActionStates.P1Attack:
						attackNumber = 1;
						CameraController.Manager.OnCamera (attackNumber, 1);
						P1Animator.PlayGroup ((AnimGroup)attackNumber + 1);
						Game.P2DamageTaken = Game.Manager.P1.Attack;
						Game.AttackExpGain += ExpGain;
						break;
					case ActionStates.P1FastAttack:
						attackNumber = 2;
						CameraController.Manager.OnCamera (attackNumber, 1);
						P1Animator.PlayGroup ((AnimGroup)attackNumber + 1);
						Game.P2DamageTaken = Game.Manager.P1.Attack;
						Game.AttackExpGain += ExpGain;
						break;
					case ActionStates.P1ChargeAttack:
						attackNumber = 3;
						CameraController.Manager.OnCamera (attackNumber, 1);
						P1Animator.PlayGroup ((AnimGroup)attackNumber + 1);
						Game.P2DamageTaken = Game.Manager.P1.Attack;
						Game.AttackExpGain += ExpGain;
						break;
					
					case ActionStates.P1Defend:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Block);
						Game.P1SpecialGained = 1;
						Game.DefenseExpGain += ExpGain;
						break;
					case ActionStates.P1DefendSpecial:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Block);
						Game.P1SpecialGained = 3;
						Game.DefenseExpGain += (ExpGain * 3);
						break;
					
					case ActionStates.P1Throw:
						CameraController.Manager.OnCamera (4, 1);
						P1Animator.PlayGroup (AnimGroup.Throw);
						Game.P2DamageTaken = Game.Manager.P1.Throw;
						Game.BreakExpGain += ExpGain;
						break;
					case ActionStates.P1Special:
						CameraController.Manager.OnCamera (5, 1);
						P1Animator.PlayGroup (AnimGroup.Special);
						Game.P2DamageTaken = Game.Manager.P1.Defense * 4;
						break;
						
					case ActionStates.P1Taunt:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Charge);
						Game.P1SpecialGained = 2;
						break;
					
					case ActionStates.P2Attack:
						P1Animator.PlayGroup (AnimGroup.Idle);
						Game.P1DamageTaken = Game.Manager.P2.Attack;
						break;
					case ActionStates.P2FastAttack:
						P1Animator.PlayGroup (AnimGroup.Idle);
						Game.P1DamageTaken = Game.Manager.P2.Attack;
						break;
					case ActionStates.P2ChargeAttack:
						P1Animator.PlayGroup (AnimGroup.Idle);
						Game.P1DamageTaken = Game.Manager.P2.Attack;
						break;
					
					case ActionStates.P2Defend:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Attack1);
						Game.P2SpecialGained = 1;
						break;
					case ActionStates.P2DefendSpecial:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Special);
						Game.P2SpecialGained = 3;
						break;
					
					case ActionStates.P2Throw:
						CameraController.Manager.OnCamera (4, 2);
						P1Animator.PlayGroup (AnimGroup.Idle);
						Game.P1DamageTaken = Game.Manager.P2.Throw;
						break;
					case ActionStates.P2Special:
						CameraController.Manager.OnCamera (5, 2);
						P1Animator.PlayGroup (AnimGroup.Idle);
						Game.P1DamageTaken = Game.Manager.P2.Defense * 4;
						break;
					
					case ActionStates.P2Taunt:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Idle);
						Game.P2SpecialGained = 2;
						break;
					
					case ActionStates.Skip:
						CameraController.Manager.OpenMain ();
						P1Animator.PlayGroup (AnimGroup.Idle);
						break;
				}
			}
			
			if (!P2Animator.isAnimating)
			{
				switch (Game.CounterState[ActionStateIndex])
				{
					case ActionStates.P1Attack:
						P2Animator.PlayGroup (AnimGroup.Idle);
					break;
					case ActionStates.P1FastAttack:
						P2Animator.PlayGroup (AnimGroup.Idle);
					break;
					case ActionStates.P1ChargeAttack:
						P2Animator.PlayGroup (AnimGroup.Idle);
					break;
					
					case ActionStates.P1Defend:
						P2Animator.PlayGroup (AnimGroup.Attack1);
					break;
					case ActionStates.P1DefendSpecial:
						P2Animator.PlayGroup (AnimGroup.Special);
					break;
					
					case ActionStates.P1Throw:
						P2Animator.PlayGroup (AnimGroup.Idle);
					break;
					case ActionStates.P1Special:
						P2Animator.PlayGroup (AnimGroup.Idle);
					break;
					
					case ActionStates.P1Taunt:
						P2Animator.PlayGroup (AnimGroup.Idle);
					break;
					
					case ActionStates.P2Attack:
						attackNumber = 1;
						CameraController.Manager.OnCamera (attackNumber, 2);
						P2Animator.PlayGroup ((AnimGroup)attackNumber + 1);
					break;
					case ActionStates.P2FastAttack:
						attackNumber = 2;
						CameraController.Manager.OnCamera (attackNumber, 2);
						P2Animator.PlayGroup ((AnimGroup)attackNumber + 1);
					break;
					case ActionStates.P2ChargeAttack:
						attackNumber = 3;
						CameraController.Manager.OnCamera (attackNumber, 2);
						P2Animator.PlayGroup ((AnimGroup)attackNumber + 1);
					break;
					
					case ActionStates.P2Defend:
						P2Animator.PlayGroup (AnimGroup.Block);
					break;
					case ActionStates.P2DefendSpecial:
						P2Animator.PlayGroup (AnimGroup.Block);
					break;
					
					case ActionStates.P2Throw:
						P2Animator.PlayGroup (AnimGroup.Throw);
					break;
					case ActionStates.P2Special:
						P2Animator.PlayGroup (AnimGroup.Special);
					break;
					
					case ActionStates.P2Taunt:
						P2Animator.PlayGroup (AnimGroup.Charge);
					break;
					
					case ActionStates.Skip:
						P2Animator.PlayGroup (AnimGroup.Idle);
					break;
				}
			}
			
			// Next step after a reply: a special ends the round, otherwise play continues at the
			// next slot in Action. Action's bonus check is not repeated here, so a round whose
			// last slot ends in a reply goes straight to EndTurn.
			if (P1Animator.isDone && P2Animator.isDone)
			{
				ApplySpecial ();
				
				if (Game.Manager.P1Health <= 0)
				{
					BattleController.Manager.BattleState = BattleStates.End;
					CameraController.Manager.OpenMain ();
				}
				else if (Game.Manager.P2Health <= 0)
				{
					BattleController.Manager.BattleState = BattleStates.End;
					CameraController.Manager.OpenMain ();
				}
				else if (Game.CounterState[ActionStateIndex] == ActionStates.P1Special || Game.CounterState[ActionStateIndex] == ActionStates.P2Special)
					BattleState = BattleStates.EndTurn;
				else if (ActionStateIndex < 2)
				{
					ActionStateIndex++;
					
					BattleState = BattleStates.Action;
				}
				else
					BattleState = BattleStates.EndTurn;
				
				P1Animator.Reset ();
				P2Animator.Reset ();
			}
			else
			{
				// Here only FallFlinch, not Fall, triggers StandUp.
				if (P1Animator.isDone && (P2Animator.CurrentAnim == AnimGroup.BlockFlinch || P2Animator.CurrentAnim == AnimGroup.Block))
					P2Animator.PlayGroup (AnimGroup.BlockToIdle);
				else if (P1Animator.isDone && P2Animator.CurrentAnim == AnimGroup.FallFlinch)
					P2Animator.PlayGroup (AnimGroup.StandUp);
					
				else if (P2Animator.isDone && (P1Animator.CurrentAnim == AnimGroup.BlockFlinch || P1Animator.CurrentAnim == AnimGroup.Block))
					P1Animator.PlayGroup (AnimGroup.BlockToIdle);
				else if (P2Animator.isDone && P1Animator.CurrentAnim == AnimGroup.FallFlinch)
					P1Animator.PlayGroup (AnimGroup.StandUp);
			}
			break;
		}
	}
	
	/// <summary>
	/// Queues one player choice at ActionIndex. Online, slots are resolved only once both sides'
	/// third slots are filled; offline each slot is resolved at once against P2's matching slot,
	/// which must already be set.
	/// </summary>
	public IEnumerator AddAction (ActionTypes iVal)
	{
		if (Game.Mode == GameModes.Multiplayer)
		{
			// Any online choice restarts the countdown.
			ActionCounter = MaxActionTime;
			
			// A slot that is already filled is not overwritten.
			if (P1Action[ActionIndex] == ActionTypes.None)
				P1Action[ActionIndex] = iVal;
			
			if (ActionIndex < 2)
				ActionIndex++;
			else
			{
				// If P2's third slot is still empty, EnemyAction's matching branch resolves the
				// round when it arrives.
				if (P1Action[2] != ActionTypes.None && P2Action[2] != ActionTypes.None)
				{
					for (int i = 0; i <= 2; i++)
						GenerateActionState (i);
					
					// Play(true) is the direction OnAttack, OnDefend and OnThrow use when a menu's
					// flag is set, so any open submenu is closed before play starts.
					if (AttackOpen)
						AttackActions.Play (true);
					
					if (DefenseOpen)
						DefenseActions.Play (true);
					
					if (BreakOpen)
						BreakActions.Play (true);
					
					// A 0.1 s pause before Action begins.
					yield return new WaitForSeconds (0.1f);
					
					BattleState = BattleStates.Action;
				}
				
				if (P1Action[2] != ActionTypes.None && ActionParent.active)
					ActionParent.SetActiveRecursively (false);
			}
		}
		else if (iVal == ActionTypes.Special)
		{
			// An offline Special fills every remaining slot with Special. Each pass fills P2's
			// slot first: GenerateAction when AutoGenerate is set, otherwise EnemyAction with
			// Attack, which offline writes P2Action[ActionIndex] before returning, so
			// GenerateActionState sees both sides.
			while (ActionIndex <= 2)
			{
				P1Action[ActionIndex] = iVal;
				
				if (AutoGenerate)
					GenerateAction ();
				else
					StartCoroutine (EnemyAction (ActionTypes.Attack));
					
				GenerateActionState (ActionIndex);
				
				ActionIndex++;
			}
			// Action starts at once, without the submenu closing or pause used by single choices.
			BattleState = BattleStates.Action;
		}
		else
		{
			// Offline, P2's slot at this index must already hold its choice, filled by the Select
			// step of CheckStates or by EnemyAction.
			P1Action[ActionIndex] = iVal;
			
			GenerateActionState (ActionIndex);
					
			if (ActionIndex < 2)
				ActionIndex++;
			else
			{
				if (AttackOpen)
					AttackActions.Play (true);
				
				if (DefenseOpen)
					DefenseActions.Play (true);
				
				if (BreakOpen)
					BreakActions.Play (true);
				
				yield return new WaitForSeconds (0.1f);
				
				BattleState = BattleStates.Action;
			}
		}
	}
	
	/// <summary>
	/// Same flow as AddAction, used by OnDamageEnd's timeout. Online it neither restarts the
	/// countdown nor hides the action menu.
	/// </summary>
	public IEnumerator AutoAction (ActionTypes iVal)
	{
		if (Game.Mode == GameModes.Multiplayer)
		{
			if (P1Action[ActionIndex] == ActionTypes.None)
				P1Action[ActionIndex] = iVal;
		
			if (ActionIndex < 2)
				ActionIndex++;
			else if (P1Action[2] != ActionTypes.None && P2Action[2] != ActionTypes.None)
			{
				for (int i = 0; i <= 2; i++)
					GenerateActionState (i);
				
				if (AttackOpen)
					AttackActions.Play (true);
				
				if (DefenseOpen)
					DefenseActions.Play (true);
				
				if (BreakOpen)
					BreakActions.Play (true);
				
				yield return new WaitForSeconds (0.1f);
				
				BattleState = BattleStates.Action;
			}
		}
		else if (iVal == ActionTypes.Special)
		{
			while (ActionIndex <= 2)
			{
				P1Action[ActionIndex] = iVal;
				
				if (AutoGenerate)
					GenerateAction ();
				else
					StartCoroutine (EnemyAction (ActionTypes.Attack));
					
				GenerateActionState (ActionIndex);
				
				ActionIndex++;
			}
			BattleState = BattleStates.Action;
		}
		else
		{
			P1Action[ActionIndex] = iVal;
					
			GenerateActionState (ActionIndex);
					
			if (ActionIndex < 2)
				ActionIndex++;
			else
			{
				if (AttackOpen)
					AttackActions.Play (true);
				
				if (DefenseOpen)
					DefenseActions.Play (true);
				
				if (BreakOpen)
					BreakActions.Play (true);
				
				yield return new WaitForSeconds (0.1f);
				
				BattleState = BattleStates.Action;
			}
		}
	}
	
	/// <summary>
	/// Queues the opponent's choice. Online it fills P2's slots at EnemyIndex and resolves the
	/// round when both third slots are filled; offline it writes P2's slot at the player's
	/// ActionIndex and returns without yielding.
	/// </summary>
	public IEnumerator EnemyAction (ActionTypes iVal)
	{
		if (Game.Mode == GameModes.Multiplayer)
		{
			if (P2Action[EnemyIndex] == ActionTypes.None)
				P2Action[EnemyIndex] = iVal;
			
			if (EnemyIndex < 2)
				EnemyIndex++;
			else if (P1Action[2] != ActionTypes.None && P2Action[2] != ActionTypes.None)
			{
				for (int i = 0; i <= 2; i++)
					GenerateActionState (i);
				
				if (AttackOpen)
					AttackActions.Play (true);
				
				if (DefenseOpen)
					DefenseActions.Play (true);
				
				if (BreakOpen)
					BreakActions.Play (true);
				
				yield return new WaitForSeconds (0.1f);
				
				BattleState = BattleStates.Action;
			}
		}
		else
			P2Action[ActionIndex] = iVal;
	}
	
	/// <summary>
	/// Set when the AI declines a special this round. The slot then stays empty for one frame, and
	/// the next GenerateAction call goes to the normal roll.
	/// </summary>
	bool SpecialCheck = false;
	
	/// <summary>
	/// Chooses P2's action for slot ActionIndex. With a full meter at slot 0 the AI may open with a
	/// Special, and once slot 0 holds Special later slots repeat it; otherwise it draws a move
	/// family weighted by type and health and may play a telegraph animation.
	/// </summary>
	public void GenerateAction ()
	{
		float roll = 0;
		
		if (Game.Manager.P2Special == 3 && ActionIndex == 0 && !SpecialCheck)
		{
			// Lower health makes a special likelier: under 40% a roll of 50 or less, from 40% up
			// to 80% a roll of 20 or less, otherwise a roll under 10. At 30 of 100 health the
			// fraction is 0.3, so a special comes about half the time.
			if (Mathf.InverseLerp (0, Game.Manager.P2.Health, Game.Manager.P2Health) < 0.4f)
			{
				Debug.Log ("Enemy health is less than 40%.");
				
				roll = Random.value * 100;
				
				if (roll <= 50)
				{
					Debug.Log ("Random number generated is " + roll);
					P2Action[0] = ActionTypes.Special;
				}
				else
					SpecialCheck = true;
			}
			else if (Mathf.InverseLerp (0, Game.Manager.P2.Health, Game.Manager.P2Health) >= 0.4f && Mathf.InverseLerp (0, Game.Manager.P2.Health, Game.Manager.P2Health) < 0.8f)
			{
				Debug.Log ("Enemy health is between 40-80%.");
				
				roll = Random.value * 100;
				
				if (roll <= 20)
				{
					Debug.Log ("Random number generated is " + roll);
					P2Action[0] = ActionTypes.Special;
				}
				else
					SpecialCheck = true;
			}
			else
			{
				Debug.Log ("Enemy health is " + (Mathf.InverseLerp (0, Game.Manager.P2.Health, Game.Manager.P2Health) * 100) + "%");
				
				roll = Random.value * 100;
				
				if (roll < 10)
				{
					Debug.Log ("Random number generated is " + roll);
					P2Action[0] = ActionTypes.Special;
				}
				else
					SpecialCheck = true;
			}
		}
		else if (Game.Manager.P2Special == 3 && P2Action[0] == ActionTypes.Special)
			P2Action[ActionIndex] = ActionTypes.Special;
		else
		{
			// roll picks the move family and tellRoll decides whether to play a telegraph
			// animation. Random.Range with ints excludes the upper bound, so (1,4), (4,7) and
			// (7,10) each give three consecutive enum values. These are paired with the TellAttack,
			// TellBlock and TellBreak hints. A roll of exactly 0 fails the "> 0" tests and falls
			// into the last family.
			roll = Random.value;
			var tellRoll = Random.Range (0.0f, 1.0f);
			ActionTypes generated = ActionTypes.None;
			
			// Family weights by type, with the lower split used at 30% health or below. Power:
			// breaks 30%, blocks 30%, attacks 40% (25/25/50 when low). Defense: attacks, breaks,
			// then blocks. Speed: attacks, blocks, then breaks. The last family is the likeliest
			// and has the largest telegraph chance.
			switch (Game.Manager.P2.Type)
			{
				case CharacterType.Power:
					if (Mathf.InverseLerp (0, Game.Manager.P2.Health, Game.Manager.P2Health) > 0.3f)
					{
						if (roll > 0 && roll <= 0.3f)
						{
							generated = (ActionTypes)Random.Range (7, 10);
							if (tellRoll <= 0.05f)
								P2Animator.PlayGroup (AnimGroup.TellBreak);
						}
						else if (roll > 0.3f && roll <= 0.6f)
						{
							generated = (ActionTypes)Random.Range (4, 7);
							if (tellRoll <= 0.05f)
								P2Animator.PlayGroup (AnimGroup.TellBlock);
						}
						else
						{
							generated = (ActionTypes)Random.Range (1, 4);
							if (tellRoll <= 0.1f)
								P2Animator.PlayGroup (AnimGroup.TellAttack);
						}
					}
					else
					{
						if (roll > 0 && roll <= 0.25f)
						{
							generated = (ActionTypes)Random.Range (7, 10);
							if (tellRoll <= 0.1f)
								P2Animator.PlayGroup (AnimGroup.TellBreak);
						}
						else if (roll > 0.25f && roll <= 0.5f)
						{
							generated = (ActionTypes)Random.Range (4, 7);
							if (tellRoll <= 0.05f)
								P2Animator.PlayGroup (AnimGroup.TellBlock);
						}
						else
						{
							generated = (ActionTypes)Random.Range (1, 4);
							if (tellRoll <= 0.15f)
								P2Animator.PlayGroup (AnimGroup.TellAttack);
						}
					}
					break;
				case CharacterType.Defense:
					if (Mathf.InverseLerp (0, Game.Manager.P2.Health, Game.Manager.P2Health) > 0.3f)
					{
						if (roll > 0 && roll <= 0.3f)
						{
							generated = (ActionTypes)Random.Range (1, 4);
							if (tellRoll <= 0.05f)
								P2Animator.PlayGroup (AnimGroup.TellAttack);
						}
						else if (roll > 0.3f && roll <= 0.6f)
						{
							generated = (ActionTypes)Random.Range (7, 10);
							if (tellRoll <= 0.05f)
								P2Animator.PlayGroup (AnimGroup.TellBreak);
						}
						else
						{
							generated = (ActionTypes)Random.Range (4, 7);
							if (tellRoll <= 0.1f)
								P2Animator.PlayGroup (AnimGroup.TellBlock);
						}
					}
					else
					{
						if (roll > 0 && roll <= 0.25f)
						{
							generated = (ActionTypes)Random.Range (1, 4);
							if (tellRoll <= 0.1f)
								P2Animator.PlayGroup (AnimGroup.TellAttack);
						}
						else if (roll > 0.25f && roll <= 0.5f)
						{
							generated = (ActionTypes)Random.Range (7, 10);
							if (tellRoll <= 0.05f)
								P2Animator.PlayGroup (AnimGroup.TellBreak);
						}
						else
						{
							generated = (ActionTypes)Random.Range (4, 7);
							if (tellRoll <= 0.15f)
								P2Animator.PlayGroup (AnimGroup.TellBlock);
						}
					}
					break;
				case CharacterType.Speed:
					if (Mathf.InverseLerp (0, Game.Manager.P2.Health, Game.Manager.P2Health) > 0.3f)
					{
						if (roll > 0 && roll <= 0.3f)
						{
							generated = (ActionTypes)Random.Range (1, 4);
							if (tellRoll <= 0.05f)
								P2Animator.PlayGroup (AnimGroup.TellAttack);
						}
						else if (roll > 0.3f && roll <= 0.6f)
						{
							generated = (ActionTypes)Random.Range (4, 7);
							if (tellRoll <= 0.05f)
								P2Animator.PlayGroup (AnimGroup.TellBlock);
						}
						else
						{
							// For example, a Speed fighter above 30% health with roll 0.7 draws
							// Random.Range(7, 10), and a tellRoll of 0.08 plays TellBreak.
							generated = (ActionTypes)Random.Range (7, 10);
							if (tellRoll <= 0.1f)
								P2Animator.PlayGroup (AnimGroup.TellBreak);
						}
					}
					else
					{
						if (roll > 0 && roll <= 0.25f)
						{
							generated = (ActionTypes)Random.Range (1, 4);
							if (tellRoll <= 0.05f)
								P2Animator.PlayGroup (AnimGroup.TellAttack);
						}
						else if (roll > 0.25f && roll <= 0.5f)
						{
							generated = (ActionTypes)Random.Range (4, 7);
							if (tellRoll <= 0.1f)
								P2Animator.PlayGroup (AnimGroup.TellBlock);
						}
						else
						{
							generated = (ActionTypes)Random.Range (7, 10);
							if (tellRoll <= 0.15f)
								P2Animator.PlayGroup (AnimGroup.TellBreak);
						}
					}
					break;
			}
			
			// A type outside the three leaves generated as None, so the slot stays empty and
			// Select calls again next frame.
			P2Action[ActionIndex] = generated;
		}			
	}

	/// <summary>
	/// Resolves slot iVal into who acts first (Game.ActionState) and who replies, if anyone
	/// (Game.CounterState). The returned value is always ActionStates.None. Callers must read
	/// the Game arrays instead.
	/// </summary>
	public ActionStates GenerateActionState (int iVal)
	{
        // Only at slot 2 are all three choices on each side known. A Special met by three Defends
        // replaces slot 0 with a DefendSpecial for the defender and returns without resolving slot
        // 2 normally.
        if (iVal == 2)
		{
			if (P1Action[0] == ActionTypes.Special &&
				P2Action[0] == ActionTypes.Defend &&
				P2Action[1] == ActionTypes.Defend &&
				P2Action[2] == ActionTypes.Defend)
			{
				Game.ActionState[0] = ActionStates.P2DefendSpecial;
				Game.CounterState[0] = ActionStates.None;
				return ActionStates.None;
			}
			
			if (P2Action[0] == ActionTypes.Special &&
				P1Action[0] == ActionTypes.Defend &&
				P1Action[1] == ActionTypes.Defend &&
				P1Action[2] == ActionTypes.Defend)
			{
				Game.ActionState[0] = ActionStates.P1DefendSpecial;
				Game.CounterState[0] = ActionStates.None;
				return ActionStates.None;
			}
		}
		
		// Resolves the slot by P1's choice against P2's. Where both pick the same kind, speed
		// decides, and P1 goes first unless its Speed is strictly lower: with speeds 5 and 5,
		// P1Attack leads and P2Attack replies.
		switch (P1Action[iVal])
		{
			case ActionTypes.Attack:
				if (P2Action[iVal] == ActionTypes.Attack)
				{
					Game.ActionState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P2Attack : ActionStates.P1Attack;
					Game.CounterState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P1Attack : ActionStates.P2Attack;
				}
				else if (P2Action[iVal] == ActionTypes.FastAttack)
				{
					// A fast attack takes the first move from a normal or charge attack, and the
					// slower attack replies.
					Game.ActionState[iVal] = ActionStates.P2FastAttack;
					Game.CounterState[iVal] = ActionStates.P1Attack;
				}
				else if (P2Action[iVal] == ActionTypes.ChargeAttack)
				{
					Game.ActionState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P2ChargeAttack : ActionStates.P1Attack;
					Game.CounterState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P1Attack : ActionStates.P2ChargeAttack;
				}
				else if (P2Action[iVal] == ActionTypes.Defend)
				{
					// A defend absorbs any attack with no reply.
					Game.ActionState[iVal] = ActionStates.P2Defend;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Counter)
				{
					// A counter blocks first, then replies with a fast attack.
					Game.ActionState[iVal] = ActionStates.P2Counter;
					Game.CounterState[iVal] = ActionStates.P2FastAttack;
				}
				else if (P2Action[iVal] == ActionTypes.Taunt)
				{
					// Taunts and breaks do not stop an attack, so only P1's attack plays.
					Game.ActionState[iVal] = ActionStates.P1Attack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Break)
				{
					Game.ActionState[iVal] = ActionStates.P1Attack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.DamageBreak)
				{
					Game.ActionState[iVal] = ActionStates.P1Attack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.HealthBreak)
				{
					Game.ActionState[iVal] = ActionStates.P1Attack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Special)
				{
					// An enemy special overrides every P1 choice except Special.
					Game.ActionState[iVal] = ActionStates.P2Special;
					Game.CounterState[iVal] = ActionStates.None;
				}
				break;
			case ActionTypes.FastAttack:
				if (P2Action[iVal] == ActionTypes.Attack)
				{
					Game.ActionState[iVal] = ActionStates.P1FastAttack;
					Game.CounterState[iVal] = ActionStates.P2Attack;
				}
				else if (P2Action[iVal] == ActionTypes.FastAttack)
				{
					Game.ActionState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P2FastAttack : ActionStates.P1FastAttack;
					Game.CounterState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P1FastAttack : ActionStates.P2FastAttack;
				}
				else if (P2Action[iVal] == ActionTypes.ChargeAttack)
				{
					Game.ActionState[iVal] = ActionStates.P1FastAttack;
					Game.CounterState[iVal] = ActionStates.P2ChargeAttack;
				}
				else if (P2Action[iVal] == ActionTypes.Defend)
				{
					Game.ActionState[iVal] = ActionStates.P2Defend;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Counter)
				{
					Game.ActionState[iVal] = ActionStates.P2Counter;
					Game.CounterState[iVal] = ActionStates.P2FastAttack;
				}
				else if (P2Action[iVal] == ActionTypes.Taunt)
				{
					Game.ActionState[iVal] = ActionStates.P1FastAttack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Break)
				{
					Game.ActionState[iVal] = ActionStates.P1FastAttack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.DamageBreak)
				{
					Game.ActionState[iVal] = ActionStates.P1FastAttack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.HealthBreak)
				{
					Game.ActionState[iVal] = ActionStates.P1FastAttack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Special)
				{
					Game.ActionState[iVal] = ActionStates.P2Special;
					Game.CounterState[iVal] = ActionStates.None;
				}
				break;
			case ActionTypes.ChargeAttack:
				if (P2Action[iVal] == ActionTypes.Attack)
				{
					Game.ActionState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P2Attack : ActionStates.P1ChargeAttack;
					Game.CounterState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P1ChargeAttack : ActionStates.P2Attack;
				}
				else if (P2Action[iVal] == ActionTypes.FastAttack)
				{
					Game.ActionState[iVal] = ActionStates.P2FastAttack;
					Game.CounterState[iVal] = ActionStates.P1ChargeAttack;
				}
				else if (P2Action[iVal] == ActionTypes.ChargeAttack)
				{
					Game.ActionState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P2ChargeAttack : ActionStates.P1ChargeAttack;
					Game.CounterState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P1ChargeAttack : ActionStates.P2ChargeAttack;
				}
				else if (P2Action[iVal] == ActionTypes.Defend)
				{
					Game.ActionState[iVal] = ActionStates.P2Defend;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Counter)
				{
					Game.ActionState[iVal] = ActionStates.P2Counter;
					Game.CounterState[iVal] = ActionStates.P2FastAttack;
				}
				else if (P2Action[iVal] == ActionTypes.Taunt)
				{
					Game.ActionState[iVal] = ActionStates.P1ChargeAttack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Break)
				{
					Game.ActionState[iVal] = ActionStates.P1ChargeAttack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.DamageBreak)
				{
					Game.ActionState[iVal] = ActionStates.P1ChargeAttack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.HealthBreak)
				{
					Game.ActionState[iVal] = ActionStates.P1ChargeAttack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Special)
				{
					Game.ActionState[iVal] = ActionStates.P2Special;
					Game.CounterState[iVal] = ActionStates.None;
				}
				break;
			case ActionTypes.Defend:
				if (P2Action[iVal] == ActionTypes.Attack)
				{
					Game.ActionState[iVal] = ActionStates.P1Defend;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.FastAttack)
				{
					Game.ActionState[iVal] = ActionStates.P1Defend;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.ChargeAttack)
				{
					Game.ActionState[iVal] = ActionStates.P1Defend;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Defend)
				{
					// Two defensive choices cancel into Skip, where both fighters idle.
					Game.ActionState[iVal] = ActionStates.Skip;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Counter)
				{
					Game.ActionState[iVal] = ActionStates.Skip;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Taunt)
				{
					// A taunt against a defender plays alone and earns the taunter special points.
					Game.ActionState[iVal] = ActionStates.P2Taunt;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Break)
				{
					// Any break throws a defender.
					Game.ActionState[iVal] = ActionStates.P2Throw;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.HealthBreak)
				{
					Game.ActionState[iVal] = ActionStates.P2Throw;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.DamageBreak)
				{
					Game.ActionState[iVal] = ActionStates.P2Throw;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Special)
				{
					Game.ActionState[iVal] = ActionStates.P2Special;
					Game.CounterState[iVal] = ActionStates.None;
				}
				break;
			case ActionTypes.Counter:
				if (P2Action[iVal] == ActionTypes.Attack)
				{
					// Counter against any attack: P1 blocks, then replies with a fast attack.
					Game.ActionState[iVal] = ActionStates.P1Counter;
					Game.CounterState[iVal] = ActionStates.P1FastAttack;
				}
				else if (P2Action[iVal] == ActionTypes.FastAttack)
				{
					Game.ActionState[iVal] = ActionStates.P1Counter;
					Game.CounterState[iVal] = ActionStates.P1FastAttack;
				}
				else if (P2Action[iVal] == ActionTypes.ChargeAttack)
				{
					Game.ActionState[iVal] = ActionStates.P1Counter;
					Game.CounterState[iVal] = ActionStates.P1FastAttack;
				}
				else if (P2Action[iVal] == ActionTypes.Defend)
				{
					Game.ActionState[iVal] = ActionStates.Skip;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Counter)
				{
					Game.ActionState[iVal] = ActionStates.Skip;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Taunt)
				{
					Game.ActionState[iVal] = ActionStates.P2Taunt;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Break)
				{
					Game.ActionState[iVal] = ActionStates.P2Throw;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.HealthBreak)
				{
					Game.ActionState[iVal] = ActionStates.P2Throw;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.DamageBreak)
				{
					Game.ActionState[iVal] = ActionStates.P2Throw;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Special)
				{
					Game.ActionState[iVal] = ActionStates.P2Special;
					Game.CounterState[iVal] = ActionStates.None;
				}
				break;
			case ActionTypes.Taunt:
				if (P2Action[iVal] == ActionTypes.Attack)
				{
					Game.ActionState[iVal] = ActionStates.P2Attack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.FastAttack)
				{
					Game.ActionState[iVal] = ActionStates.P2FastAttack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.ChargeAttack)
				{
					Game.ActionState[iVal] = ActionStates.P2ChargeAttack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Defend)
				{
					Game.ActionState[iVal] = ActionStates.P1Taunt;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Counter)
				{
					Game.ActionState[iVal] = ActionStates.P1Taunt;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Taunt)
				{
					// Both taunt: P1 taunts first, then P2 replies with its own taunt.
					Game.ActionState[iVal] = ActionStates.P1Taunt;
					Game.CounterState[iVal] = ActionStates.P2Taunt;
				}
				else if (P2Action[iVal] == ActionTypes.Break)
				{
					Game.ActionState[iVal] = ActionStates.P2Throw;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.HealthBreak)
				{
					Game.ActionState[iVal] = ActionStates.P2Throw;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.DamageBreak)
				{
					Game.ActionState[iVal] = ActionStates.P2Throw;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Special)
				{
					Game.ActionState[iVal] = ActionStates.P2Special;
					Game.CounterState[iVal] = ActionStates.None;
				}
				break;
			// The three break kinds resolve alike here; their different effects come later in
			// ApplyDamage.
			case ActionTypes.Break:
			case ActionTypes.DamageBreak:
			case ActionTypes.HealthBreak:
				if (P2Action[iVal] == ActionTypes.Attack)
				{
					Game.ActionState[iVal] = ActionStates.P2Attack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.FastAttack)
				{
					Game.ActionState[iVal] = ActionStates.P2FastAttack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.ChargeAttack)
				{
					Game.ActionState[iVal] = ActionStates.P2ChargeAttack;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Defend)
				{
					Game.ActionState[iVal] = ActionStates.P1Throw;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Counter)
				{
					Game.ActionState[iVal] = ActionStates.P1Throw;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Taunt)
				{
					Game.ActionState[iVal] = ActionStates.P1Throw;
					Game.CounterState[iVal] = ActionStates.None;
				}
				else if (P2Action[iVal] == ActionTypes.Break)
				{
					// Break against break: the faster side throws first and the other replies.
					Game.ActionState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P2Throw : ActionStates.P1Throw;
					Game.CounterState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P1Throw : ActionStates.P2Throw;
				}
				else if (P2Action[iVal] == ActionTypes.DamageBreak)
				{
					Game.ActionState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P2Throw : ActionStates.P1Throw;
					Game.CounterState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P1Throw : ActionStates.P2Throw;
				}
				else if (P2Action[iVal] == ActionTypes.HealthBreak)
				{
					Game.ActionState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P2Throw : ActionStates.P1Throw;
					Game.CounterState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P1Throw : ActionStates.P2Throw;
				}
				else if (P2Action[iVal] == ActionTypes.Special)
				{
					Game.ActionState[iVal] = ActionStates.P2Special;
					Game.CounterState[iVal] = ActionStates.None;
				}
				break;
			// Special against special lets speed decide who goes first.
			case ActionTypes.Special:
				if (P2Action[iVal] == ActionTypes.Special)
				{
					Game.ActionState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P2Special : ActionStates.P1Special;
					Game.CounterState[iVal] = Game.Manager.P1.Speed < Game.Manager.P2.Speed ? ActionStates.P1Special : ActionStates.P2Special;
				}
				else
					Game.ActionState[iVal] = ActionStates.P1Special;
				break;
		}
		
		return ActionStates.None;
	}
	
	/// <summary>
	/// Player's special button. Offline, AddAction fills all three slots before its first yield;
	/// online it fills only the current slot.
	/// </summary>
	public void OnSpecial ()
	{
		StartCoroutine (AddAction (ActionTypes.Special));
		
		SpecialButton.gameObject.active = false;

        // Arms the timer that lets Update add the remaining Specials 1 to 3 s apart.
        if (Game.Mode == GameModes.Multiplayer)
        {
            specialTiming = Time.time + (1f + Random.value * 2f);
            specialCounter = Time.time;
        }
		
		var para = new Hashtable ();
		para.Add ("special", true);
		
		Muneris.AppEvent.AppEvents.Report ("Battle", para);
	}
	
	/// <summary>
	/// The OnEnemy* handlers queue the opponent's choice through EnemyAction.
	/// </summary>
	public void OnEnemySpecial ()
	{
		StartCoroutine (EnemyAction (ActionTypes.Special));
	}
	
	/// <summary>
	/// Each attack button queues its action, hides the special button, toggles the attack submenu
	/// through OnAttack and reports the choice.
	/// </summary>
	public void OnNormalAttack ()
	{
		StartCoroutine (AddAction (ActionTypes.Attack));
		
		SpecialButton.gameObject.active = false;
		
		OnAttack ();
		
		var para = new Hashtable ();
		para.Add ("attack", "normal");
		
		Muneris.AppEvent.AppEvents.Report ("Battle", para);
	}
	
	public void OnEnemyNormalAttack ()
	{
		StartCoroutine (EnemyAction (ActionTypes.Attack));
	}
	
	public void OnFastAttack ()
	{
		StartCoroutine (AddAction (ActionTypes.FastAttack));
		
		SpecialButton.gameObject.active = false;
		
		OnAttack ();
		
		var para = new Hashtable ();
		para.Add ("attack", "fast");
		
		Muneris.AppEvent.AppEvents.Report ("Battle", para);
	}
	
	public void OnEnemyFastAttack ()
	{
		StartCoroutine (EnemyAction (ActionTypes.FastAttack));
	}
	
	public void OnChargeAttack ()
	{
		StartCoroutine (AddAction (ActionTypes.ChargeAttack));
		
		SpecialButton.gameObject.active = false;
		
		OnAttack ();
		
		var para = new Hashtable ();
		para.Add ("attack", "charge");
		
		Muneris.AppEvent.AppEvents.Report ("Battle", para);
	}
	
	public void OnEnemyChargeAttack ()
	{
		StartCoroutine (EnemyAction (ActionTypes.ChargeAttack));
	}
	
	/// <summary>
	/// Toggles the defense submenu: the tween plays in the direction of the current flag, then the
	/// flag flips, so with DefenseOpen false it plays backward and the flag becomes true.
	/// </summary>
	public void OnDefend ()
	{
		DefenseActions.Play (DefenseOpen);
		
		DefenseOpen = !DefenseOpen;
	}
	
	/// <summary>
	/// Block, taunt and counter buttons queue their action and toggle the defense submenu back
	/// through OnDefend.
	/// </summary>
	public void OnBlock ()
	{
		StartCoroutine (AddAction (ActionTypes.Defend));
		
		SpecialButton.gameObject.active = false;
		
		OnDefend ();
		
		var para = new Hashtable ();
		para.Add ("defense", "block");
		
		Muneris.AppEvent.AppEvents.Report ("Battle", para);
	}
	
	public void OnEnemyBlock ()
	{
		StartCoroutine (EnemyAction (ActionTypes.Defend));
	}
	
	public void OnTaunt ()
	{
		StartCoroutine (AddAction (ActionTypes.Taunt));
		
		SpecialButton.gameObject.active = false;
		
		OnDefend ();
		
		var para = new Hashtable ();
		para.Add ("defense", "taunt");
		
		Muneris.AppEvent.AppEvents.Report ("Battle", para);
	}
	
	public void OnEnemyTaunt ()
	{
		StartCoroutine (EnemyAction (ActionTypes.Taunt));
	}
	
	public void OnCounter ()
	{
		StartCoroutine (AddAction (ActionTypes.Counter));
		
		SpecialButton.gameObject.active = false;
		
		OnDefend ();
		
		var para = new Hashtable ();
		para.Add ("defense", "counter");
		
		Muneris.AppEvent.AppEvents.Report ("Battle", para);
	}
	
	public void OnEnemyCounter ()
	{
		StartCoroutine (EnemyAction (ActionTypes.Counter));
	}
	
	/// <summary>
	/// The same toggle for the break submenu.
	/// </summary>
	public void OnThrow ()
	{
		BreakActions.Play (BreakOpen);
		
		BreakOpen = !BreakOpen;
	}
	
	public void OnNormalBreak ()
	{
		StartCoroutine (AddAction (ActionTypes.Break));
		
		SpecialButton.gameObject.active = false;
		
		OnThrow ();
		
		var para = new Hashtable ();
		para.Add ("break", "normal");
		
		Muneris.AppEvent.AppEvents.Report ("Battle", para);
	}
	
	public void OnEnemyNormalBreak ()
	{
		StartCoroutine (EnemyAction (ActionTypes.Break));
	}
	
	public void OnDamageBreak ()
	{
		StartCoroutine (AddAction (ActionTypes.DamageBreak));
		
		SpecialButton.gameObject.active = false;
		
		OnThrow ();
		
		var para = new Hashtable ();
		para.Add ("break", "damage");
		
		Muneris.AppEvent.AppEvents.Report ("Battle", para);
	}
	
	public void OnEnemyDamageBreak ()
	{
		StartCoroutine (EnemyAction (ActionTypes.DamageBreak));
	}
	
	public void OnHealthBreak ()
	{
		StartCoroutine (AddAction (ActionTypes.HealthBreak));
		
		SpecialButton.gameObject.active = false;
		
		OnThrow ();
		
		var para = new Hashtable ();
		para.Add ("break", "health");
		
		Muneris.AppEvent.AppEvents.Report ("Battle", para);
	}
	
	public void OnEnemyHealthBreak ()
	{
		StartCoroutine (EnemyAction (ActionTypes.HealthBreak));
	}
	
	public void OnAttack ()
	{
		AttackActions.Play (AttackOpen);
		
		AttackOpen = !AttackOpen;
	}
	
	/// <summary>
	/// If the attack menu is open, any other open submenu is closed by clearing its flag and
	/// replaying its tween from the start, so only one menu stays open.
	/// </summary>
	public void OnAttackActionScale ()
	{
		if (AttackOpen)
		{
			if (DefenseOpen)
			{
				DefenseOpen = !DefenseOpen;
				DefenseActions.Reset ();
				DefenseActions.Play (true);
			}
			
			if (BreakOpen)
			{
				BreakOpen = !BreakOpen;
				BreakActions.Reset ();
				BreakActions.Play (true);
			}
		}
	}
	
	/// <summary>
	/// Same rule with the defense menu as the open one.
	/// </summary>
	public void OnDefenseActionScale ()
	{
		if (DefenseOpen)
		{
			if (AttackOpen)
			{
				AttackOpen = !AttackOpen;
				AttackActions.Reset ();
				AttackActions.Play (true);
			}
			
			if (BreakOpen)
			{
				BreakOpen = !BreakOpen;
				BreakActions.Reset ();
				BreakActions.Play (true);
			}
		}
	}
	
	/// <summary>
	/// Same rule with the break menu as the open one.
	/// </summary>
	public void OnBreakActionScale ()
	{
		if (BreakOpen)
		{
			if (AttackOpen)
			{
				AttackOpen = !AttackOpen;
				AttackActions.Reset ();
				AttackActions.Play (true);
			}
			
			if (DefenseOpen)
			{
				DefenseOpen = !DefenseOpen;
				DefenseActions.Reset ();
				DefenseActions.Play (true);
			}
		}
	}
	
	/// <summary>
	/// Advances the state that is current when called. Start opens Select once both sides are
	/// ready; BonusChance without a tap gives the opponent's outcome; Select refreshes the online
	/// countdown; End saves results and leaves the battle.
	/// </summary>
	public IEnumerator OnStateEnd ()
	{
		if (BattleState == BattleStates.Start)
		{
			// yield break leaves the state unchanged until both flags are set.
			if (!PlayerReady || !EnemyReady)
				yield break;
			
			BattleState = BattleStates.Select;
			
			// The AI chooses slot 0 immediately.
			if (Game.Mode != GameModes.Multiplayer && AutoGenerate)
				GenerateAction ();
		
			Game.isCameraReady = true;
			
			// Waits one frame before starting the intermission camera.
			yield return null;
			
			StartCoroutine (CameraController.Manager.OpenIntermission ());
			
			// Online, the countdown is shown if the current slot is empty.
			if (Game.Mode == GameModes.Multiplayer && P1Action[ActionIndex] == ActionTypes.None)
			{
				BattleController.Manager.P1DamageType.text = string.Empty;
				BattleController.Manager.P1Damage.text = ActionCounter + string.Empty;
				BattleController.Manager.P1DamageIndicator.animation.Play ("LeftDamageInOut");
			}
		}
		else if (BattleState == BattleStates.BonusChance)
		{
			BtnScreen.enabled = false;

			// The lapse outcomes are the opposite of OnScreenTap's: +3 gives P2Defend and -3 gives
			// P2Attack.
			if (P1ActionSum == 3)
				Game.BonusState = ActionStates.P2Defend;
			else if (P1ActionSum == -3)
				Game.BonusState = ActionStates.P2Attack;

			// Clearing the tally keeps a later slot from reopening the chance.
			P1ActionSum = 0;
			
			BattleState = BattleStates.Bonus;
		}
		else if (BattleState == BattleStates.Bonus)
			yield break;
		else if (BattleState == BattleStates.Select)
		{
			if (Game.Mode == GameModes.Multiplayer)
			{
				// While a submenu is open the countdown is held at its maximum.
				if (AttackOpen || DefenseOpen || BreakOpen)
				{
					ActionCounter = MaxActionTime;
					yield break;
				}
				
				if (P1Action[ActionIndex] == ActionTypes.None)
				{
					BattleController.Manager.P1DamageType.text = string.Empty;
					BattleController.Manager.P1Damage.text = ActionCounter + string.Empty;
					BattleController.Manager.P1DamageIndicator.animation.Play ("LeftDamageInOut");
				}
			}
		}
		else if (BattleState == BattleStates.End)
		{
			if (Game.Mode == GameModes.Survival)
			{
				// More enemies remain in this node: advance progress and assign the next. A win
				// reloads the level for the next fight; a loss fades to the character panel.
				if (Survival.CurrentNodeProgress < Survival.Manager.Nodes[Survival.CurrentNodeIndex].EnemyCount)
				{
					Survival.CurrentNodeProgress++;
					Survival.Manager.AssignEnemy ();
					
					if (HasWon)
						Game.Manager.ReloadLevel ();
				else
				{
					Game.Manager.FadeToObject (lifeBars, characterPanel);
					Game.isCameraReady = false;
				}
				}
				else
				{
					// Node finished: a win allocates experience and processes the node results;
					// either way the node's coins are banked and the menu returns.
					if (HasWon)
					{
						AllocateExp ();
						
						Survival.Manager.ProcessNodeResults ();
					}
					
					// The node's coins are banked once, as the fighter shop saves them.
					Game.Coins += Game.CoinsGained;
					SecurePrefs.SetInt ("Coins", Game.Coins);
					
					Game.Manager.FadeToObject (lifeBars, characterPanel);
					Game.isCameraReady = false;
				}
			}
			else
			{
				Game.Manager.FadeToObject (lifeBars, characterPanel);
				Game.isCameraReady = false;
				
				// Outside Survival the battle's coins are banked whether or not the player won.
				Game.Coins += Game.CoinsGained;
				SecurePrefs.SetInt ("Coins", Game.Coins);
				
				if (HasWon)
				{
					// Pregenerated fighters gain no experience.
					if (!Game.Manager.P1.Pregen) AllocateExp ();
					
					float[] fStats = null;
					CharacterSheet Char = null;
					
					if (Game.Mode == GameModes.Story)
						Campaign.CurrentNode.Finished = true;
					
					if (Game.Mode == GameModes.Arcade)
					{
						Char = Character.Manager.Characters[Game.P2Index];
						
						// Beating an arcade opponent at its current arcade level raises that level
						// by one, up to 99, and saves its sheet: ArcadeLevel 4 against a level 4
						// opponent becomes 5.
						if (Game.Manager.P2.Level == Char.ArcadeLevel && Char.ArcadeLevel < 99)
						{
							Char.ArcadeLevel++;
							
							// Saved in the order of Stats; 1 in Unlocked means unlocked.
							fStats = new float[10];
							
							fStats[(int)Stats.Level] = Char.Level;
							
							fStats[(int)Stats.Health] = Char.Health;
							fStats[(int)Stats.Attack] = Char.Attack;
							fStats[(int)Stats.Defense] = Char.Defense;
							fStats[(int)Stats.Throw] = Char.Throw;
							
							fStats[(int)Stats.AttackExp] = Char.AttackExp;
							fStats[(int)Stats.DefenseExp] = Char.DefenseExp;
							fStats[(int)Stats.ThrowExp] = Char.ThrowExp;
							
							fStats[(int)Stats.Unlocked] = Char.Unlocked ? 1 : 0;
							
							fStats[(int)Stats.ArcadeLevel] = Char.ArcadeLevel;
							
							ArrayPrefs.SetFloatArray (Char.Name + "CharacterSheet", fStats);
						}
					}

					// A win over a locked opponent at index 9 or above unlocks it, both in the
					// saved sheet and on the in-memory character.
					if (!Game.Manager.P2.Unlocked && Game.P2Index >= 9)
					{
						Char = Character.Manager.Characters[Game.P2Index];
						
						fStats = new float[10];
							
						fStats[(int)Stats.Level] = Char.Level;
						
						fStats[(int)Stats.Health] = Char.Health;
						fStats[(int)Stats.Attack] = Char.Attack;
						fStats[(int)Stats.Defense] = Char.Defense;
						fStats[(int)Stats.Throw] = Char.Throw;
						
						fStats[(int)Stats.AttackExp] = Char.AttackExp;
						fStats[(int)Stats.DefenseExp] = Char.DefenseExp;
						fStats[(int)Stats.ThrowExp] = Char.ThrowExp;
						
						fStats[(int)Stats.Unlocked] = 1;
						
						fStats[(int)Stats.ArcadeLevel] = Char.ArcadeLevel;
						
						ArrayPrefs.SetFloatArray (Char.Name + "CharacterSheet", fStats);
						
						Character.Manager.Characters[Game.P2Index].Unlocked = true;
					}
					
					// Any win outside Survival unlocks the battle arena.
					if (!Game.BattleArena.Unlocked)
					{
						Game.BattleArena.Unlocked = true;
					}
				}
			}
		}
	}
	
	/// <summary>
	/// Online countdown tick during Select, lowering ActionCounter by 1 per call. With a submenu
	/// open the count restarts and AutoActionCheck polls every 0.3 s until the menus close.
	/// </summary>
	public void OnDamageEnd ()
	{
		if (BattleState == BattleStates.Select && Game.Mode == GameModes.Multiplayer)
		{
			if (AttackOpen || DefenseOpen || BreakOpen)
			{
				ActionCounter = MaxActionTime;
				
				InvokeRepeating ("AutoActionCheck", 0.3f, 0.3f);
			}
			else
			{
				ActionCounter -= 1;
				
				// While time remains and the slot is empty, shows the count, e.g. 9 after the
				// first tick from 10.
				if (ActionCounter > 0 && P1Action[ActionIndex] == ActionTypes.None)
				{
					BattleController.Manager.P1DamageType.text = string.Empty;
					BattleController.Manager.P1Damage.text = ActionCounter + string.Empty;
					BattleController.Manager.P1DamageIndicator.animation.Stop ();
					BattleController.Manager.P1DamageIndicator.animation.Play ("LeftDamageInOut");
				}
				else
				{
					// Out of time, or the slot already filled: picks a random action unless the
					// round opened with a Special. Mathf.RoundToInt(Random.value * 8) + 1 gives
					// 1..9, with 1 and 9 half as likely as the rest: 0.05 gives 0.4, rounds to 0
					// and yields 1.
					if (P1Action[0] != ActionTypes.Special)
						StartCoroutine (AutoAction ((ActionTypes)Mathf.RoundToInt (Random.value * 8) + 1));
					
					if (P1Action[ActionIndex] == ActionTypes.None)
					{
						BattleController.Manager.P1DamageType.text = string.Empty;
						BattleController.Manager.P1Damage.text = MaxActionTime + string.Empty;
						BattleController.Manager.P1DamageIndicator.animation.Stop ();
						BattleController.Manager.P1DamageIndicator.animation.Play ("LeftDamageInOut");
					}
					
					// The count restarts for the next slot.
					ActionCounter = MaxActionTime;
				}
			}
		}
	}
	
	/// <summary>
	/// Holds the count while any submenu is open; once all are closed it shows the count once and
	/// stops polling.
	/// </summary>
	public void AutoActionCheck ()
	{
		if (AttackOpen || DefenseOpen || BreakOpen)
			ActionCounter = MaxActionTime;
		else
		{
			if (P1Action[ActionIndex] == ActionTypes.None)
			{
				BattleController.Manager.P1DamageType.text = string.Empty;
				BattleController.Manager.P1Damage.text = ActionCounter + string.Empty;
				BattleController.Manager.P1DamageIndicator.animation.Stop ();
				BattleController.Manager.P1DamageIndicator.animation.Play ("LeftDamageInOut");
			}
			
			CancelInvoke ("AutoActionCheck");
		}
	}
	
	/// <summary>
	/// Turns pooled experience into stat points. Raising a stat by 1 costs experience equal to its
	/// current value, and leftovers carry on: Attack 10, AttackExp 4 and a gain of 15 make 19,
	/// spend 10 to reach Attack 11 with 9 left, and store 9 as AttackExp. Each stat is capped at 50
	/// times its base.
	/// </summary>
	public void AllocateExp ()
	{
		float tempValue;
		
		while (Game.AttackExpGain > 0)
		{
			tempValue = Game.Manager.P1.AttackExp + Game.AttackExpGain;
			
			if (tempValue >= Game.Manager.P1.Attack)
			{
				tempValue -= Game.Manager.P1.Attack;
				
				Game.AttackExpGain = tempValue;
				
				Game.Manager.P1.AttackExp = 0;
				Game.Manager.P1.Attack = Mathf.Clamp (Game.Manager.P1.Attack + 1, 1, Game.Manager.P1.baseAttack * 50);
			}
			else
			{
				Game.Manager.P1.AttackExp = Game.Manager.P1.AttackExp + Game.AttackExpGain;
				Game.AttackExpGain = 0;
			}
		}
		
		while (Game.DefenseExpGain > 0)
		{
			tempValue = Game.Manager.P1.DefenseExp + Game.DefenseExpGain;
			
			if (tempValue >= Game.Manager.P1.Defense)
			{
				tempValue -= Game.Manager.P1.Defense;
				
				Game.DefenseExpGain = tempValue;
				
				Game.Manager.P1.DefenseExp = 0;
				Game.Manager.P1.Defense = Mathf.Clamp (Game.Manager.P1.Defense + 1, 1, Game.Manager.P1.baseDefense * 50);
			}
			else
			{
				Game.Manager.P1.DefenseExp = Game.Manager.P1.DefenseExp + Game.DefenseExpGain;
				Game.DefenseExpGain = 0;
			}
		}
		
		while (Game.BreakExpGain > 0)
		{
			tempValue = Game.Manager.P1.ThrowExp + Game.BreakExpGain;
			
			if (tempValue >= Game.Manager.P1.Throw)
			{
				tempValue -= Game.Manager.P1.Throw;
				
				Game.BreakExpGain = tempValue;
				
				Game.Manager.P1.ThrowExp = 0;
				Game.Manager.P1.Throw = Mathf.Clamp (Game.Manager.P1.Throw + 1, 1, Game.Manager.P1.baseThrow * 50);
			}
			else
			{
				Game.Manager.P1.ThrowExp = Game.Manager.P1.ThrowExp + Game.BreakExpGain;
				Game.BreakExpGain = 0;
			}
		}
		
		// Level follows the three stats: (Attack + Defense + Throw - 6) / 6, truncated, so 11 + 10
		// + 9 gives 24 / 6 = 4. It only rises here.
		var tempLevel = (int)((Game.Manager.P1.Attack + Game.Manager.P1.Defense + Game.Manager.P1.Throw - 6) / 6);
		
		if (tempLevel > Game.Manager.P1.Level) {
			levelGained = true;
			Game.Manager.P1.Level = tempLevel;
			
			// A rise recomputes max health, e.g. baseHealth 100 with Level 4 and hpModifier 10
			// gives 100 + 40 - 20 = 120.
			Game.Manager.P1.Health = Game.Manager.P1.baseHealth + (Game.Manager.P1.Level * Game.Manager.P1.hpModifier - 20);
		}
		
		// Saved as ten floats indexed by Stats under <Name>CharacterSheet, the same layout
		// OnStateEnd writes for opponents.
		float[] fStats = new float[10];
		
		fStats[(int)Stats.Level] = Game.Manager.P1.Level;
		
		fStats[(int)Stats.Health] = Game.Manager.P1.Health;
		fStats[(int)Stats.Attack] = Game.Manager.P1.Attack;
		fStats[(int)Stats.Defense] = Game.Manager.P1.Defense;
		fStats[(int)Stats.Throw] = Game.Manager.P1.Throw;
		
		fStats[(int)Stats.AttackExp] = Game.Manager.P1.AttackExp;
		fStats[(int)Stats.DefenseExp] = Game.Manager.P1.DefenseExp;
		fStats[(int)Stats.ThrowExp] = Game.Manager.P1.ThrowExp;
		
		fStats[(int)Stats.Unlocked] = Game.Manager.P1.Unlocked ? 1 : 0;
		
		fStats[(int)Stats.ArcadeLevel] = Game.Manager.P1.ArcadeLevel;
		
		ArrayPrefs.SetFloatArray (Game.Manager.P1.Name + "CharacterSheet", fStats);
	}
	
	/// <summary>
	/// Tap during a bonus chance: +3 gives P1Attack and -3 gives P1Defend; the tally is cleared and
	/// Bonus plays the reward.
	/// </summary>
	public void OnScreenTap ()
	{
		BtnScreen.enabled = false;
		
		BattleTextHolder.animation.Play ("ScaleOut");
		
		if (P1ActionSum == 3)
			Game.BonusState = ActionStates.P1Attack;
		else if (P1ActionSum == -3)
			Game.BonusState = ActionStates.P1Defend;

		P1ActionSum = 0;
		
		BattleState = BattleStates.Bonus;
	}
	
	/// <summary>
	/// Settles the damage CheckStates set, P1's side first. For each side taking damage it adds a
	/// type modifier, may add a critical, applies the attacker's action modifier outside Bonus,
	/// shows the number and lowers health, clamped at 0. A side taking no damage is checked for a
	/// block instead.
	/// </summary>
	public void ApplyDamage ()
	{
		float Damage;
		float ModDamage = 0;
		bool Crit;
		
		bool isGood;
		
		if (Game.P1DamageTaken > 0)
		{
			// isGood asks whether P2's chosen action beats P1's in this slot.
			isGood = AttackAdvantage (P2Action[ActionStateIndex], P1Action[ActionStateIndex]);
			
			Advantage Adv = BattleController.GetAdvantage (Game.Manager.P2.Type, Game.Manager.P1.Type);
				
			// Modifier as a share of base damage: Normal gives +10% when isGood, else 0; Bad gives
			// 0 when isGood, else -10%; Good gives +20% when isGood, else +10%.
			switch (Adv)
			{
				case Advantage.Normal:
					if (isGood)
					{
						BattleController.Manager.P1DamageType.text = BattleController.Manager.GoodText;
						BattleController.Manager.P1Damage.text = "[FF8100]";
						ModDamage = Game.P1DamageTaken * 0.1f;
						P1ActionSum--;
					}
					else
					{
						BattleController.Manager.P1DamageType.text = string.Empty;
						BattleController.Manager.P1Damage.text = "[FFFFFF]";
						ModDamage = 0;
					}
					break;
				case Advantage.Bad:
					if (isGood)
					{
						BattleController.Manager.P1DamageType.text = string.Empty;
						BattleController.Manager.P1Damage.text = "[FFFFFF]";
						ModDamage = 0;
						P1ActionSum--;
					}
					else
					{
						BattleController.Manager.P1DamageType.text = BattleController.Manager.BadText;
						BattleController.Manager.P1Damage.text = "[FF0000]";
						ModDamage = -(Game.P1DamageTaken * 0.1f);
					}
					break;
				case Advantage.Good:
					if (isGood)
					{
						BattleController.Manager.P1DamageType.text = BattleController.Manager.GreatText;
						ModDamage = Game.P1DamageTaken * 0.2f;
						BattleController.Manager.P1Damage.text = "[FF8100]";
						P1ActionSum--;
					}
					else
					{
						BattleController.Manager.P1DamageType.text = BattleController.Manager.GoodText;
						BattleController.Manager.P1Damage.text = "[FFD800]";
						ModDamage = Game.P1DamageTaken * 0.1f;
					}
					break;
			}
			
			// NextDouble times 100 lies in 0..100, so a Luck of 5 crits about 5% of the time;
			// crits apply only outside multiplayer.
			Crit = battleRandom.NextDouble () * 100 <= Game.Manager.P2.Luck;
			
			// Worked example: base 20, Normal and isGood gives 20 + 2 = 22 after rounding. A
			// FastAttack then scales 22 to 17.6, shown as 18 by {0:N0} while health drops by 17.6.
			Damage = Mathf.Round (Game.P1DamageTaken + ModDamage);

			if (Game.Mode != GameModes.Multiplayer)
			{
				if (Crit)
				{
					BattleController.Manager.P1DamageType.text = BattleController.Manager.CriticalText;
					BattleController.Manager.P1Damage.text = "[FF8100]";
					Damage += Damage * 0.35f;
				}
			}
			
			// Action modifiers: fast attacks deal 80%, charge attacks 50%, Break deals half and
			// heals the attacker by that half, HealthBreak heals the attacker by the full amount
			// and deals nothing, and Special empties the user's meter.
			if (BattleController.Manager.BattleState != BattleStates.Bonus) {
                switch (P2Action[ActionStateIndex])
                {
                    case ActionTypes.FastAttack:
                        Damage *= 0.8f;
                        break;
                    case ActionTypes.ChargeAttack:
                        // An advantaged charge attack earns a special point; clamping to 1..3
                        // lifts a meter of 0 straight to 1.
                        if (isGood)
                            Game.Manager.P2Special = Mathf.Clamp (Game.Manager.P2Special + 1, 1, 3);
                        Damage *= 0.5f;
                        break;
                    case ActionTypes.Break:
					    BattleController.Manager.P2DamageType.text = BattleController.Manager.HealthText;
					    BattleController.Manager.P2Damage.text = "[00FF00]+" + string.Format ("{0:N0}", Damage * 0.5f) + "[-]";
					    BattleController.Manager.P2DamageIndicator.animation.Play ("RightDamageInOut");
					    Game.Manager.P2Health = Mathf.Clamp (Game.Manager.P2Health + (Damage * 0.5f), 0, Game.Manager.P2.Health);
					    Damage *= 0.5f;
                        break;
                    case ActionTypes.HealthBreak:
					    BattleController.Manager.P2DamageType.text = BattleController.Manager.HealthText;
					    BattleController.Manager.P2Damage.text = "[00FF00]+" + string.Format ("{0:N0}", Damage) + "[-]";
					    BattleController.Manager.P2DamageIndicator.animation.Play ("RightDamageInOut");
					    Game.Manager.P2Health = Mathf.Clamp (Game.Manager.P2Health + Damage, 0, Game.Manager.P2.Health);
					    Damage = 0;
                        break;
                    case ActionTypes.Special:
                        Game.Manager.P2Special = 0;
                        break;
                }
			}
			
			BattleController.Manager.P1Damage.text += string.Format ("{0:N0}", Damage) + "[-]";
			BattleController.Manager.P1DamageIndicator.animation.Play ("LeftDamageInOut");
			
			// Health is clamped to 0..max, which the End checks in CheckStates rely on.
			Game.Manager.P1Health = Mathf.Clamp (Game.Manager.P1Health - Damage, 0, Game.Manager.P1.Health);
			
			Game.P1DamageTaken = 0;
		}
		else
		{
			// No damage: a held Block counts toward P1's tally and earns coins, and Block or
			// BlockFlinch shows Blocked.
			if (BattleController.Manager.P1Animator.CurrentAnim == AnimGroup.Block) {
                P1ActionSum++;
			    ApplyCoinGain ();
            }
			
            if (BattleController.Manager.P1Animator.CurrentAnim == AnimGroup.Block || BattleController.Manager.P1Animator.CurrentAnim == AnimGroup.BlockFlinch)
            {
				BattleController.Manager.P1DamageType.text = string.Empty;
				BattleController.Manager.P1Damage.text = "[009cff]" + BattleController.Manager.BlockedText + "[-]";
				BattleController.Manager.P1DamageIndicator.animation.Play ("LeftDamageInOut");
			}
			
			// A special that dealt no damage still empties P2's meter.
			if (P2Action[ActionStateIndex] == ActionTypes.Special)
				Game.Manager.P2Special = 0;
		}
		
		if (Game.P2DamageTaken > 0)
		{
            // Every hit on P2 earns coins.
            ApplyCoinGain();

			isGood = AttackAdvantage (P1Action[ActionStateIndex], P2Action[ActionStateIndex]);
			
			Advantage Adv = BattleController.GetAdvantage (Game.Manager.P1.Type, Game.Manager.P2.Type);
				
			switch (Adv)
			{
				case Advantage.Normal:
					if (isGood)
					{
						BattleController.Manager.P2DamageType.text = BattleController.Manager.GoodText;
						BattleController.Manager.P2Damage.text = "[FFD800]";
						ModDamage = Game.P2DamageTaken * 0.1f;
						P1ActionSum++;
					}
					else
					{
						BattleController.Manager.P2DamageType.text = string.Empty;
						BattleController.Manager.P2Damage.text = "[FFFFFF]";
						ModDamage = 0;
					}
					break;
				case Advantage.Bad:
					if (isGood)
					{
						BattleController.Manager.P2DamageType.text = string.Empty;
						BattleController.Manager.P2Damage.text = "[FFFFFF]";
						ModDamage = 0;
						P1ActionSum++;
					}
					else
					{
						BattleController.Manager.P2DamageType.text = BattleController.Manager.BadText;
						BattleController.Manager.P2Damage.text = "[FF0000]";
						ModDamage = -(Game.P2DamageTaken * 0.1f);
					}
					break;
				case Advantage.Good:
					if (isGood)
					{
						BattleController.Manager.P2DamageType.text = BattleController.Manager.GreatText;
						BattleController.Manager.P2Damage.text = "[FF8100]";
						ModDamage = Game.P2DamageTaken * 0.2f;
						P1ActionSum++;
					}
					else
					{
						BattleController.Manager.P2DamageType.text = BattleController.Manager.GoodText;
						BattleController.Manager.P2Damage.text = "[FFD800]";
						ModDamage = Game.P2DamageTaken * 0.1f;
					}
					break;
			}
			
			Crit = battleRandom.NextDouble () * 100 <= Game.Manager.P1.Luck;
			
			Damage = Mathf.Round (Game.P2DamageTaken + ModDamage);
			
			if (Game.Mode != GameModes.Multiplayer)
			{
				if (Crit)
				{
					BattleController.Manager.P2DamageType.text = BattleController.Manager.CriticalText;
					BattleController.Manager.P2Damage.text = "[FF8100]";
					Damage += Damage * 0.35f;
				}
			}
			
			if (BattleController.Manager.BattleState != BattleStates.Bonus) {
                switch (P1Action[ActionStateIndex])
                {
                    case ActionTypes.FastAttack:
                        Damage *= 0.8f;
                        break;
                    case ActionTypes.ChargeAttack:
                        if (isGood)
                            Game.Manager.P1Special = Mathf.Clamp (Game.Manager.P1Special + 1, 1, 3);
                        Damage *= 0.5f;
                        break;
                    case ActionTypes.Break:
					BattleController.Manager.P1DamageType.text = BattleController.Manager.HealthText;
					BattleController.Manager.P1Damage.text = "[00FF00]+" + string.Format ("{0:N0}", Damage * 0.5f) + "[-]";
					BattleController.Manager.P1DamageIndicator.animation.Play ("LeftDamageInOut");
					Game.Manager.P1Health = Mathf.Clamp (Game.Manager.P1Health + (Damage * 0.5f), 0, Game.Manager.P1.Health);
					Damage *= 0.5f;
                        break;
                    case ActionTypes.HealthBreak:
					BattleController.Manager.P1DamageType.text = BattleController.Manager.HealthText;
					BattleController.Manager.P1Damage.text = "[00FF00]+" + string.Format ("{0:N0}", Damage) + "[-]";
					BattleController.Manager.P1DamageIndicator.animation.Play ("LeftDamageInOut");
					Game.Manager.P1Health = Mathf.Clamp (Game.Manager.P1Health + Damage, 0, Game.Manager.P1.Health);
					Damage = 0;
                        break;
                    case ActionTypes.Special:
                        Game.Manager.P1Special = 0;
                        break;
                }
			}
			
			BattleController.Manager.P2Damage.text += string.Format ("{0:N0}", Damage) + "[-]";
			BattleController.Manager.P2DamageIndicator.animation.Play ("RightDamageInOut");
			
			Game.Manager.P2Health = Mathf.Clamp (Game.Manager.P2Health - Damage, 0, Game.Manager.P2.Health);
			
			Game.P2DamageTaken = 0;
		}
		else
		{
			// P2 blocking counts against P1's tally.
			if (BattleController.Manager.P2Animator.CurrentAnim == AnimGroup.Block)
				P1ActionSum--;
			
			if (BattleController.Manager.P2Animator.CurrentAnim == AnimGroup.Block || BattleController.Manager.P2Animator.CurrentAnim == AnimGroup.BlockFlinch)
			{
				BattleController.Manager.P2DamageType.text = string.Empty;
				BattleController.Manager.P2Damage.text = "[009cff]" + BattleController.Manager.BlockedText + "[-]";
				BattleController.Manager.P2DamageIndicator.animation.Play ("RightDamageInOut");
			}
			
			if (P1Action[ActionStateIndex] == ActionTypes.Special)
				Game.Manager.P1Special = 0;
		}
	}
	
	/// <summary>
	/// Adds pending special gains from the slot to each meter, clamped to 1..3, and clears them: a
	/// meter of 2 plus a taunt's 2 ends at 3.
	/// </summary>
	public void ApplySpecial ()
	{
		if (Game.P1SpecialGained != 0)
		{
			Game.Manager.P1Special = Mathf.Clamp (Game.Manager.P1Special + Game.P1SpecialGained, 1, 3);
			Game.P1SpecialGained = 0;
		}
		
		if (Game.P2SpecialGained != 0)
		{
			Game.Manager.P2Special = Mathf.Clamp (Game.Manager.P2Special + Game.P2SpecialGained, 1, 3);
			Game.P2SpecialGained = 0;
		}
	}
	
	/// <summary>
	/// True when the attacker's action beats the target's: attacks beat breaks and taunts, breaks
	/// beat defend, taunt and counter, and a special beats every action but defend, counter and
	/// special. Other pairings give false.
	/// </summary>
	public static bool AttackAdvantage (ActionTypes attacker, ActionTypes target)
	{
		switch (attacker)
		{
			case ActionTypes.Attack:
			case ActionTypes.FastAttack:
			case ActionTypes.ChargeAttack:
				switch (target)
				{
					case ActionTypes.Attack:
					case ActionTypes.FastAttack:
					case ActionTypes.ChargeAttack:
						return false;
					case ActionTypes.Break:
					case ActionTypes.DamageBreak:
					case ActionTypes.HealthBreak:
						return true;
					case ActionTypes.Taunt:
						return true;
				}
			break;
			case ActionTypes.Break:
			case ActionTypes.DamageBreak:
			case ActionTypes.HealthBreak:
				switch (target)
				{
					case ActionTypes.Defend:
					case ActionTypes.Taunt:
					case ActionTypes.Counter:
						return true;
					case ActionTypes.Break:
					case ActionTypes.DamageBreak:
					case ActionTypes.HealthBreak:
						return false;
				}
			break;
			case ActionTypes.Special:
				switch (target)
				{
					case ActionTypes.Attack:
					case ActionTypes.FastAttack:
					case ActionTypes.ChargeAttack:
					case ActionTypes.Break:
					case ActionTypes.DamageBreak:
					case ActionTypes.HealthBreak:
					case ActionTypes.Taunt:
						return true;
				}
			break;
		}
		
		return false;
	}
	
	/// <summary>
	/// Type triangle: Power is good against Defense, Defense against Speed and Speed against Power,
	/// with the reverse bad and mirror matches normal. Types outside the three give Normal.
	/// </summary>
	public static Advantage GetAdvantage (CharacterType attacker, CharacterType target)
	{
		switch (attacker) {
		case CharacterType.Power:
			switch (target) {
			case CharacterType.Power:
				return Advantage.Normal;
			case CharacterType.Defense:
				return Advantage.Good;
			case CharacterType.Speed:
				return Advantage.Bad;
			}
			break;
		case CharacterType.Defense:
			switch (target) {
			case CharacterType.Power:
				return Advantage.Bad;
			case CharacterType.Defense:
				return Advantage.Normal;
			case CharacterType.Speed:
				return Advantage.Good;
			}
			break;
		case CharacterType.Speed:
			switch (target) {
			case CharacterType.Power:
				return Advantage.Good;
			case CharacterType.Defense:
				return Advantage.Bad;
			case CharacterType.Speed:
				return Advantage.Normal;
			}
			break;
		}
		
		return Advantage.Normal;
	}
	
	/// <summary>
	/// Reports the pause, sets isPausing and fades the life bars into the pause menu; OnResume sets
	/// the time scale back to 1.
	/// </summary>
	public void OnPause ()
	{
		var para = new Hashtable ();
		para.Add ("selected", "pause");
		
		Muneris.AppEvent.AppEvents.Report ("Battle", para);
		
		isPausing = true;

		Game.Manager.FadeToObject (lifeBars, pauseMenu);
	}

	/// <summary>
	/// Unity sends this on focus changes; regaining focus pauses the battle unless it is already
	/// paused or over.
	/// </summary>
	public void OnApplicationFocus (bool focusStatus)
	{
		if (focusStatus && !isPausing && BattleState != BattleStates.End)
			OnPause ();
	}

	public void OnResume ()
	{
		var para = new Hashtable ();
		para.Add ("selected", "resume");
		
		Muneris.AppEvent.AppEvents.Report ("Battle", para);
		
		isPausing = false;
		Time.timeScale = 1;
		Game.Manager.FadeToObject (pauseMenu, lifeBars);
	}
	
	/// <summary>
	/// Guards OnApplicationFocus from pausing a second time.
	/// </summary>
	public bool isPausing = false;
	
	/// <summary>
	/// Set by AllocateExp when the player's level rises.
	/// </summary>
	public bool levelGained = false;
	
	public int coinsGained = 0;
	
	/// <summary>
	/// When false, ApplyCoinGain adds nothing.
	/// </summary>
	public bool enableCoins = true;
	
	/// <summary>
	/// Adds the game's CoinModifier to this battle's coins; ApplyDamage calls it for each P1 block
	/// and each hit on P2.
	/// </summary>
	public void ApplyCoinGain ()
	{
		if (enableCoins)
			Game.CoinsGained += Game.Manager.CoinModifier;
	}
	
	/// <summary>
	/// Locates the scene's BattleController and stores it in Manager, logging when none is found.
	/// </summary>
	public void Main ()
	{
		Manager = (BattleController)FindObjectOfType (typeof (BattleController));
		
		if (Manager == null)
			Debug.Log ("Could not locate the Battle Manager.");
	}
}
