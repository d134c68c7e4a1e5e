/*
 * Moves between the home panel and the item and alien list panels by asking Game.Manager to fade
 * from one object to another, and loads level 1 on exit.
 */
using UnityEngine;

[System.Serializable]
public class BensHomeController : MonoBehaviour {
	
	public GameObject ItemList;
	public GameObject AlienList;
	public GameObject BenHome;
	
	public BensHomeController () {
		
	}
	
	public virtual void Start () {
		
	}
	
	public virtual void Update () {
		
	}
	
	/// <summary>
	/// Besides fading to the item list, this also sets Game.Manager.P1 from GetCharacter(0); no
	/// other transition here changes it.
	/// </summary>
	public virtual void HomeToItemsList () {
		Game.Manager.FadeToObject(BenHome, ItemList);
		Game.Manager.P1 = Character.Manager.GetCharacter(0);
	}
	
	public virtual void HomeToAlienList () {
		Game.Manager.FadeToObject(BenHome, AlienList);
	}
	
	public virtual void AlienListBack () {
		Game.Manager.FadeToObject(AlienList, BenHome);
	}
	
	public virtual void ItemListBack () {
		Game.Manager.FadeToObject(ItemList, BenHome);
	}
	
	public virtual void OnExit () {
		Game.Manager.LoadLevel(1);
	}
	
	public virtual void Main () {
		
	}
}
