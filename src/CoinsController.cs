/*
 * Shows the coin balance each frame and starts coin-pack purchases. GetCoins returns early when
 * the network is unreachable. Otherwise it notifies the HeroTime object, disables the UI, reads a
 * promotion flag from cargo outside the editor, reports the chosen pack as an app event and asks
 * the virtual store to purchase a package id. Indices 1 to 4 switch to promo ids when the flag is
 * set, while 5 to 8 always buy their own package.
 */
using UnityEngine;
using System.Collections;
using Muneris;
using Muneris.VirtualStore;



[System.Serializable]
public class CoinsController : MonoBehaviour
{
	public UILabel Coins;
	
	// Use this for initialization
	public virtual void Start ()
	{
		
	}
		
	// Update is called once per frame
	public virtual void Update ()
	{
		// The label is rewritten every frame, so any change to Game.Coins shows up on the next
		// frame.
		Coins.text = Game.Coins + "";	
	}	

	public virtual void OnFadeTo()
	{
		
	}
	
	public virtual void GetCoins(int iVal)
	{
		if(Application.internetReachability == NetworkReachability.NotReachable)
			return;
		
		GameObject.Find("HeroTime").BroadcastMessage("OnBuyCoins");
		Game.Manager.DisableUI();
		Hashtable hashTable = new Hashtable();
		
		Debug.Log("iVal " + iVal);
		
		bool hasPromo = false;
		
		// In the editor cargo is never read, so hasPromo stays false.
		if(!Application.isEditor)
	        {
				Hashtable cargo = Muneris.Muneris.GetCargo();
				
				if(cargo != null){
					// The promotion counts only when the key exists and its value prints as "1".
					if(cargo.ContainsKey("HasPromotion") && cargo["HasPromotion"].ToString() == "1")
						hasPromo = true;
				}
			}
		
		string packageID = "";
		
		// For example, iVal 2 buys "promo2" with the promotion and "package2" without it.
		switch(iVal)
		{
			case 0: // 3600
			{
				Debug.Log("bought 3600");	
					
				hashTable.Add("selected","3600 Coins");
				Muneris.AppEvent.AppEvents.Report("Coin Shop",hashTable);
				
	            // This case ignores the promotion flag.
	            Muneris.VirtualStore.VirtualStore.Purchase("package" + iVal);
	        }
			break;
			case 1:// 13500
				Debug.Log("bought 1350");
				
				hashTable.Add("selected","13500 Coins");
				Muneris.AppEvent.AppEvents.Report("Coin Shop",hashTable);
				
				if(!hasPromo)	packageID = "package" + iVal;
				else packageID = "promo1";
				
	            Muneris.VirtualStore.VirtualStore.Purchase(packageID);
				break;
			case 2:// 30000
				Debug.Log("bought 30000");
				
				hashTable.Add("selected","30000 Coins");
				Muneris.AppEvent.AppEvents.Report("Coin Shop",hashTable);
				
		       if(!hasPromo)	packageID = "package" + iVal;
				else packageID = "promo2";
				
	            Muneris.VirtualStore.VirtualStore.Purchase(packageID);
	        break;
			case 3:// 90000
				Debug.Log("bought 90000");
				
				hashTable.Add("selected","90000 Coins");
				Muneris.AppEvent.AppEvents.Report("Coin Shop",hashTable);
				
		       if(!hasPromo)	packageID = "package" + iVal;
				else packageID = "promo3";
				
	            Muneris.VirtualStore.VirtualStore.Purchase(packageID);
	        break;
			case 4: // 360000
				Debug.Log("bought 360000");
				
				hashTable.Add("selected","360000 Coins");
				Muneris.AppEvent.AppEvents.Report("Coin Shop",hashTable);
				
		       if(!hasPromo)	packageID = "package" + iVal;
				else packageID = "promo4";
				
	            Muneris.VirtualStore.VirtualStore.Purchase(packageID);
			break;
			
			case 5: //13500 promo
				hashTable.Add("selected","13500 Coins (60% Off)");
				Muneris.AppEvent.AppEvents.Report("Coin Shop",hashTable);
		
	            Muneris.VirtualStore.VirtualStore.Purchase("package" + iVal);
			break;
			case 6: // 30000 promo
				hashTable.Add("selected","30000 Coins (60% Off)");
				Muneris.AppEvent.AppEvents.Report("Coin Shop",hashTable);
				
	            Muneris.VirtualStore.VirtualStore.Purchase("package" + iVal);
			break;
			case 7: // 90000
				hashTable.Add("selected","90000 Coins (60% Off)");
				Muneris.AppEvent.AppEvents.Report("Coin Shop",hashTable);
				
	            Muneris.VirtualStore.VirtualStore.Purchase("package" + iVal);
			break;
			case 8: // 360000 promo
				hashTable.Add("selected","360000 Coins (60% Off)");
				Muneris.AppEvent.AppEvents.Report("Coin Shop",hashTable);
				
	            Muneris.VirtualStore.VirtualStore.Purchase("package" + iVal);
			break;
			
			// Unknown indices only log, after the UI has already been disabled.
			default:
			break;
		}
		
		Debug.Log("packageID " + packageID);
	}
}
