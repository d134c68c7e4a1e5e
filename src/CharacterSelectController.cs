/**
 * Script for controlling character select menu logic and interface.
 * @version: 1.2
 * @date 22.05.2012 Updated for Localization.
 * @date 13.05.2012 Updated UI for new menu polish.
 * @date 01.09.2011 Updated v1.1 to use data generated from CharacterManager.
 * @date 19.08.2011 Updated syntax - Functions become accessible from outside the main program.
 */

using UnityEngine;
using System.Collections;

[System.Serializable]
public class CharacterSelectController : MonoBehaviour
{
	/// <summary>
	/// UI widgets come in P1/P2 pairs. UpdatePanel fills the P1 set from Game.Manager.P1 and the P2
	/// set from Game.Manager.P2.
	/// </summary>
	public UILabel P1Name,P2Name;
	public UILabel P1Health,P2Health;
	public UILabel P1Level,P2Level;
	public UILabel P1Attack,P2Attack;
	public UILabel P1Defense,P2Defense;
	public UILabel P1Break,P2Break;	
	public UISprite P1Image,P2Image;
	public TweenColor P1Fade,P2Fade;
	public TweenPosition P1SlideIn,P2SlideIn;
	/// <summary>
	/// These are copied from Game.Manager at the start of each UpdatePanel call, so they only
	/// reflect the manager after that call.
	/// </summary>
	private CharacterSheet P1,P2;
	
	/// <summary>
	/// OnLocked shows this popup, and OnEnable, OnUnlock and OnCancel hide it.
	/// </summary>
	public GameObject PopupUI;
	
	//multiplayerrelated
	private bool isRemoteReady;
	/// <summary>
	/// Set by OnConfirm in multiplayer. While it is true, OnSelect returns at once and the pick is
	/// frozen.
	/// </summary>
	public bool isReady;
	
	//localization
	private Localization loc;
	/// <summary>
	/// The initial values are used as localization keys on the first OnLocalize and are then
	/// replaced by translated text.
	/// </summary>
	public string LevelPrefix = "Level";
	public string HealthPrefix = "Health";
	private string LevelKey, HealthKey;

	// Use this for initialization
	public virtual void Start ()
	{
		
	}
	
	/// <summary>
	/// Localizing comes first because UpdatePanel reads loc and the prefixes. In multiplayer the
	/// panel is only filled here once PingPong has marked the remote side ready.
	/// </summary>
	public virtual void OnEnable ()
	{
		if(Localization.instance!=null)
		OnLocalize(Localization.instance);
		
		if(Game.Mode == GameModes.Multiplayer)
		{
			// This is cleared on every enable so OnSelect accepts picks again after a previous
			// confirm.
			isReady = false;	
			
			if(isRemoteReady)
			{
				OnSelect(0);
				UpdatePanel();
			}
		}
		else
		{
			OnSelect(0);
			UpdatePanel();
		}
		
		if(PopupUI) PopupUI.SetActiveRecursively(false);
	}
	
		
	/// <summary>
	/// A null locale keeps the previous loc. A lookup that returns its own key counts as
	/// untranslated and leaves the font alone. Otherwise the prefab Resources/Fonts/&lt;result&gt;
	/// supplies the UIFont for the health, level and name labels. This is skipped when P1Health
	/// already uses that font.
	/// </summary>
	public virtual void OnLocalize (Localization locale){
		if(locale)	loc = locale;	
		
		string s = loc.Get("DlgFont");
		if(s!="DlgFont" && P1Health.font.name!=s)
		{
			GameObject go = (GameObject)Resources.Load("Fonts/" + s);
			P1Health.font = (UIFont)go.GetComponent(typeof(UIFont));
			P2Health.font = (UIFont)go.GetComponent(typeof(UIFont));
			
			P1Level.font = (UIFont)go.GetComponent(typeof(UIFont));
			P2Level.font = (UIFont)go.GetComponent(typeof(UIFont));
			
			P1Name.font = (UIFont)go.GetComponent(typeof(UIFont));
			P2Name.font = (UIFont)go.GetComponent(typeof(UIFont));
		}
		
		// The prefixes are replaced by their translation, so the keys are kept for the next call.
		if(HealthKey == null) { HealthKey = HealthPrefix; LevelKey = LevelPrefix; }
		// Suppose HealthKey is "Health" and its translation is "X". HealthPrefix becomes "X", and
		// later calls still look up "Health".
		string s1 = loc.Get(HealthKey);
		if(s1!=HealthPrefix)
			HealthPrefix = s1;
		
		string s2 = loc.Get(LevelKey);
			if(s2!=LevelPrefix)
			LevelPrefix = s2 ;
		
	} // end OnLocalize
	
	// Update is called once per frame
	public virtual void Update () 
	{
		if(Game.Mode == GameModes.Multiplayer && Game.isConnected)
		{
	
		}
			
	}
	
	// MULTIPLAYERRELATED	
	public virtual void PingPong ()
	{
		// Only the first call marks the remote side ready and selects character 0. Later calls do
		// nothing.
		if(!isRemoteReady)
		{
			isRemoteReady = true;
			OnSelect(0);
		}
	}
	
	/// <summary>
	/// Callers must set Game.Manager.P1 and P2 first. The P1 name label uses Name and the P2 name
	/// label uses AltName, but both portraits use Name.
	/// </summary>
	public virtual void UpdatePanel()
	{
		
		P1 = Game.Manager.P1;	
		P2 = Game.Manager.P2;	
	
		// LOCALIZATION
		string ls = loc.Get(P1.Name);
		if(ls!=P1Name.text) 
			P1Name.text = ls;
		
		string ls2 = loc.Get(P2.AltName);
		if(ls2!=P2Name.text) 
			P2Name.text = ls2;
		
		// The color tag wraps only the prefix, which "[-]" closes. A level of 5 gives the colored
		// prefix followed by " 5".
		P1Health.text = "[7ba006]" + HealthPrefix + "[-] " + P1.Health;
		P1Level.text = "[7ba006]" + LevelPrefix + "[-] " + P1.Level;
		
		P1Attack.text = P1.Attack.ToString();
		P1Defense.text = P1.Defense.ToString();
		P1Break.text = P1.Throw.ToString();
		P1Image.spriteName = P1.Name + " Portrait";
		

		// The tweens play forward. OnSelect and OnEnemySelect rewind them first when the pick
		// changes.
		P1Fade.Play(true);		
		P1SlideIn.Play(true);		
		
		P2Health.text = "[7ba006]" + HealthPrefix + "[-] " + P2.Health;
		P2Level.text = "[7ba006]" + LevelPrefix + "[-] " + P2.Level;
		
		P2Attack.text = P2.Attack.ToString();
		P2Defense.text = P2.Defense.ToString();
		P2Break.text = P2.Throw.ToString();
		P2Image.spriteName = P2.Name + " Portrait";
		
		P2Fade.Play(true);		
		P2SlideIn.Play(true);			
	}
	
	// Use to ccheck selection index in menus
	// Scroller Event categoryBg handling function
	public virtual void OnSelect(int iVal)
	{
		// check if multiplayer is active and ready is clicked
		if(Game.Mode == GameModes.Multiplayer && isReady)
			return;
		
		
		// The P1 tweens are rewound only when a different index is picked.
		if(Game.P1Index != iVal) //if not the same
		{
			P1Fade.Reset();
			P1SlideIn.Reset();
		}
		
		Game.P1Index = iVal;
		
		// Get Data from manager
		Game.Manager.P1 = Character.Manager.GetCharacter(iVal);
		
		// If in survival - reassign enemy
		if(Game.Mode == GameModes.Survival)
				Survival.Manager.AssignEnemy();

		// This runs after P1 and any Survival enemy are reassigned, so the panel shows both.
		UpdatePanel();	
		
		// The callout clip is loaded from Resources/Audio/Callouts/<Name>. If the clip is absent,
		// nothing plays.
		AudioClip audio = (AudioClip)Resources.Load("Audio/Callouts/" + Game.Manager.P1.Name);
		if(audio) 	Audio.PlaySound(audio, false);
		
		
		// selected character experience in BATTLE
		string s = Game.Manager.P1.Level+ ",";
		// The stats are written in the order level, health, attack, defense, throw, index. This is
		// the same layout OnEnemySelect parses.
		s += Game.Manager.P1.Health + ",";
		s += Game.Manager.P1.Attack + ",";
		s += Game.Manager.P1.Defense + ",";
		s += Game.Manager.P1.Throw + "," ;
		s += iVal;
		
		Hashtable hash = new Hashtable();
		hash.Add("selected",Game.Manager.P1.Name);
		Muneris.AppEvent.AppEvents.Report("Character Select",hash);
	}
	
	/// <summary>
	/// Null input, fewer than six fields, a non-numeric field or an out-of-range index are all
	/// ignored. For example, "5,120,10.5,8,3,2" gives character 2 at level 5 with health 120.
	/// </summary>
	public virtual void OnEnemySelect(string sVal){
		if(sVal == null)
			return;
		
		string[] fields = sVal.Split(',');
		if(fields.Length < 6)
			return;
		
		int charIndex, level, health;
		float attack, defense, throwVal;
		if(!int.TryParse(fields[5], out charIndex) ||
		   !int.TryParse(fields[0], out level) ||
		   !int.TryParse(fields[1], out health) ||
		   !float.TryParse(fields[2], out attack) ||
		   !float.TryParse(fields[3], out defense) ||
		   !float.TryParse(fields[4], out throwVal))
			return;
		
		if(charIndex < 0 || charIndex >= Character.Manager.Characters.Length)
			return;
		
		// Adjust Character Stats
		Game.P2Index = charIndex;
		// The stats generated for the level are then overwritten with the parsed values.
		Game.Manager.P2 = Character.Manager.Characters[charIndex].GenerateCharacter(level,level);
		
		Game.Manager.P2.Health = health;
		Game.Manager.P2.Attack = attack;
		Game.Manager.P2.Defense = defense;
		Game.Manager.P2.Throw = throwVal;
		
		// Unlike P1, the P2 tweens are rewound on every enemy pick.
		P2Fade.Reset();
		P2SlideIn.Reset();
		
		UpdatePanel();	
		
		Hashtable hash = new Hashtable();
		hash.Add("selected",Game.Manager.P2.Name);
		Muneris.AppEvent.AppEvents.Report("Enemy Select",hash);
		
	}
	
	public virtual void OnConfirm()
	{
		// In other modes confirming changes nothing here.
		if(Game.Mode == GameModes.Multiplayer)
			isReady = true;
	}
	
	public virtual void OnEnemyConfirm(){
		
	}
	
	public virtual void OnP1Animate()
	{
		P1Fade.Reset();
		P1SlideIn.Reset();
	}
	
	public virtual void OnLocked(){
		PopupUI.SetActiveRecursively(true);
	}
	
	public virtual void OnUnlock(){
		// The level is loaded through the manager before the popup is hidden.
		Game.Manager.LoadLevel(10);	
		PopupUI.SetActiveRecursively(false);
	}
	
	public virtual void OnCancel(){
		PopupUI.SetActiveRecursively(false);
	}
}
