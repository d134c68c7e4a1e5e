/*
 * Steps through arcade setup as a chain of panels (enemy, level, player character, stage), fading
 * out the current panel and fading in the next. BackFunction holds the back handler for the
 * current panel, and every forward or back handler replaces it with the one for the panel it
 * opens. Escape therefore goes back one panel at a time, and from the enemy panel it loads scene
 * 1. OnEnemySelect stores the opponent in Game, and OnLevelSelect replaces it with a version
 * generated for the chosen level.
 */
using System;
using System.Collections;
using UnityEngine;
using Muneris.AppEvent;

[Serializable]
public class ArcadeController : MonoBehaviour
{
	public GameObject EnemySelector, LevelSelector, CharacterSelector, StageSelector;
	public UILabel charName;
	public UISprite charPortrait;

	/// <summary>
	/// Assigned OnBack in Start, so Escape on the first panel leaves to scene 1.
	/// </summary>
	private Action BackFunction;

	public virtual void Start()
	{
		BackFunction = this.OnBack;
	}

	public virtual void Update()
	{
		if(Input.GetKeyDown(KeyCode.Escape)) BackFunction();
	}

	public virtual void OnEnable()
	{
	}

	public virtual void OnLocalize(Localization loc)
	{
		string loadfontname = loc.Get("DlgFont");
		// When the language sets a font, it is loaded only if the label is not already using it.
		if(loadfontname != "DlgFont" && this.charName.font.name != loadfontname)
		{
			GameObject thefont = (GameObject)Resources.Load("Fonts/" + loadfontname);
			this.charName.font = (UIFont)thefont.GetComponent(typeof(UIFont));
		}

		// The label shows the opponent's localized AltName, not its Name.
		string enemyName = loc.Get(Game.Manager.P2.AltName);
		if(enemyName != this.charName.text)
		{
			this.charName.text = enemyName;
		}
	}

	public virtual void OnBack()
	{
		Game.Manager.LoadLevel(1);
	}

	public virtual void OnEnemySelect(int iVal)
	{
		Debug.Log("Selecting " + Character.Manager.Characters[iVal].Name);
		Game.P2Index = iVal;
		Game.Manager.P2 = Character.Manager.GetCharacter(iVal);

		this.charPortrait.spriteName = Game.Manager.P2.Name + " Portrait";
		// Relabels the name now that P2 has changed.
		if(Localization.instance != null)
		{
			this.OnLocalize(Localization.instance);
		}

		Game.Manager.FadeToObject(EnemySelector, LevelSelector);
		this.BackFunction = this.OnLevelBack;

		Hashtable lcEvents = new Hashtable();
		lcEvents.Add("enemySelected", Game.Manager.P2.Name);
		Muneris.AppEvent.AppEvents.Report("Arcade Select", lcEvents);
	}

	public virtual void OnLevelBack()
	{
		Game.Manager.FadeToObject(LevelSelector, EnemySelector);
		this.BackFunction = this.OnBack;
	}

	public virtual void OnLevelSelect(int iVal)
	{
		// iVal is passed as both arguments. The generated character replaces P2, so the event
		// below reports the generated character's name.
		Game.Manager.P2 = Game.Manager.P2.GenerateCharacter(iVal, iVal);
		Game.Manager.FadeToObject(LevelSelector, CharacterSelector);
		this.BackFunction = this.OnCharacterBack;

		Hashtable lcEvents = new Hashtable();
		lcEvents.Add("levelSelected", iVal);
		lcEvents.Add("enemy", Game.Manager.P2.Name);
		Muneris.AppEvent.AppEvents.Report("Arcade Select", lcEvents);
	}

	public virtual void OnCharacterBack()
	{
		Game.Manager.FadeToObject(CharacterSelector, LevelSelector);
		this.BackFunction = this.OnLevelBack;
	}

	public virtual void OnCharacterGo()
	{
		Game.Manager.FadeToObject(CharacterSelector, StageSelector);
		this.BackFunction = this.OnStageBack;
	}

	public virtual void OnStageBack()
	{
		Game.Manager.FadeToObject(StageSelector, CharacterSelector);
		this.BackFunction = this.OnCharacterBack;
	}

	public virtual void Main()
	{
	}
}
