/*
 * Runs a shop panel that shows the selected item's localized name, description, price and
 * portrait, refreshes a coin readout every frame, and spends coins to unlock characters. Start
 * preselects item 14 and character 3. OnItemSelect and OnCharacterSelect store their choices in
 * Game's static fields, and OnBuyCharacter reads those fields to set the price and pick which
 * character to unlock. OnItemSelect uses the locale cached by OnLocalize, which OnEnable supplies
 * before Start runs when a Localization instance exists.
 */
using System;
using System.Collections;
using UnityEngine;

[Serializable]
public class AlienBuyController : MonoBehaviour
{
	public UILabel Name, Price, Desc, Coins;
	public UISprite Pic;
	/// <summary>
	/// Last locale handed to OnLocalize, kept so item selections can look up text without being
	/// passed a locale.
	/// </summary>
	private Localization loc;

	public virtual void Start()
	{
		OnItemSelect(14);
		OnCharacterSelect(3);
	}

	public virtual void OnEnable()
	{
		if(Localization.instance != null)
		{
			this.OnLocalize(Localization.instance);
		}
	}

	public virtual void OnLocalize(Localization locale)
	{
		// A locale that tests false keeps the previously cached one.
		if(locale)
		{
			this.loc = locale;
		}

		string loadfontname = this.loc.Get("DlgFont");
		// Get returning the key itself means this language sets no font. The name check skips
		// reloading a font already in use, and all four labels get the same loaded font.
		if(loadfontname != "DlgFont" && this.Name.font.name != loadfontname)
		{
			GameObject thefont = (GameObject)Resources.Load("Fonts/" + loadfontname);
			this.Name.font = (UIFont)thefont.GetComponent(typeof(UIFont));
			this.Price.font = (UIFont)thefont.GetComponent(typeof(UIFont));
			this.Desc.font = (UIFont)thefont.GetComponent(typeof(UIFont));
			this.Coins.font = (UIFont)thefont.GetComponent(typeof(UIFont));
		}
	}

	public virtual void Update()
	{
		// Refreshed every frame so the readout follows any change to Game.Coins.
		this.Coins.text = Game.Coins + string.Empty;
	}

	public virtual void OnItemSelect(int iVal)
	{
		Game.SelectedItemIndex = iVal;
		ItemEntry curItem = Item.Manager.Items[iVal];
		string szName = this.loc.Get(curItem.Name);
		if(szName != this.Name.text)
		{
			this.Name.text = szName;
		}
		// The description key is the item name plus " Item Desc", so an item named X is looked up
		// as "X Item Desc"; the portrait sprite follows the same pattern with " Portrait".
		string szDesc = this.loc.Get(curItem.Name + " Item Desc");
		if(szDesc != this.Desc.text)
		{
			this.Desc.text = szDesc;
		}
		this.Price.text = curItem.Price+"";
		this.Pic.spriteName = curItem.Name+" Portrait";

		Hashtable lcEvents = new Hashtable();
		lcEvents.Add("selected", curItem.Name);
		Muneris.AppEvent.AppEvents.Report("Alien Shop", lcEvents);
	}

	public virtual void OnCharacterSelect(int iVal)
	{
		Game.P1Index = iVal;
		Game.Manager.P1 = Character.Manager.Characters[Game.P1Index];

		// Index 0 plays no callout. Other characters play the clip in Audio/Callouts named after
		// the character, if such a clip loads.
		if(iVal > 0)
		{
			AudioClip calloutClip = (AudioClip)Resources.Load("Audio/Callouts/" + Game.Manager.P1.Name);
			if(calloutClip)
			{
				Audio.PlaySound(calloutClip, false);
			}
		}
	}

	public virtual void OnBuyCharacter()
	{
		// The price comes from the item chosen in OnItemSelect, while the character to unlock
		// comes from OnCharacterSelect. The reduced balance is saved straight away.
		if(Game.Coins >= Item.Manager.Items[Game.SelectedItemIndex].Price)
		{
			Game.Coins -= Item.Manager.Items[Game.SelectedItemIndex].Price;
			SecurePrefs.SetInt("Coins", Game.Coins);
			float[] vals = null;

			Hashtable lcPurchase = new Hashtable();
			lcPurchase.Add("purchased", Item.Manager.Items[Game.SelectedItemIndex].Name);
			Muneris.AppEvent.AppEvents.Report("Alien Shop", lcPurchase);

			// Character index 0 unlocks every character; any other index unlocks only that one.
			// Each sheet is saved as 10 floats under the character name plus "CharacterSheet".
			if(Game.P1Index == 0)
			{
				foreach(CharacterSheet cs in Character.Manager.Characters)
				{
					cs.Unlocked = true;
					// Saved in the order of Stats; 1 in Unlocked means unlocked.
					vals = new float[10];
					vals[(int)Stats.Level] = cs.Level;
					vals[(int)Stats.Health] = cs.Health;
					vals[(int)Stats.Attack] = cs.Attack;
					vals[(int)Stats.Defense] = cs.Defense;
					vals[(int)Stats.Throw] = cs.Throw;
					vals[(int)Stats.AttackExp] = cs.AttackExp;
					vals[(int)Stats.DefenseExp] = cs.DefenseExp;
					vals[(int)Stats.ThrowExp] = cs.ThrowExp;
					vals[(int)Stats.Unlocked] = 1;
					vals[(int)Stats.ArcadeLevel] = cs.ArcadeLevel;
					ArrayPrefs.SetFloatArray(cs.Name + "CharacterSheet", vals);
				}
			}
			else
			{
				Character.Manager.Characters[Game.P1Index].Unlocked = true;
				CharacterSheet cs = Character.Manager.Characters[Game.P1Index];
				vals = new float[10];
				vals[(int)Stats.Level] = cs.Level;
				vals[(int)Stats.Health] = cs.Health;
				vals[(int)Stats.Attack] = cs.Attack;
				vals[(int)Stats.Defense] = cs.Defense;
				vals[(int)Stats.Throw] = cs.Throw;
				vals[(int)Stats.AttackExp] = cs.AttackExp;
				vals[(int)Stats.DefenseExp] = cs.DefenseExp;
				vals[(int)Stats.ThrowExp] = cs.ThrowExp;
				vals[(int)Stats.Unlocked] = 1;
				vals[(int)Stats.ArcadeLevel] = cs.ArcadeLevel;
				ArrayPrefs.SetFloatArray(cs.Name + "CharacterSheet", vals);
			}
		}
		else
		{
			// With too few coins, the object tagged ShopControl, if one is found, receives
			// OnNotice with this panel's GameObject, and a missing receiver raises no error.
			GameObject notice = GameObject.FindWithTag("ShopControl");
			if(notice)
				notice.SendMessage("OnNotice", this.gameObject, SendMessageOptions.DontRequireReceiver);
		}
	}

	public virtual void Main()
	{
	}
}
