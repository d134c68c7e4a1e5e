using UnityEngine;

[System.Serializable]
public class ItemEntry
{
	public string Name;
	public int Price;
}

/// <summary>
/// The shop's items; the fighter shop charges the selected item's price.
/// </summary>
[System.Serializable]
public class Item : MonoBehaviour
{
	[System.NonSerialized]
	public static Item Manager;
	
	public ItemEntry[] Items;
	
	public virtual void Awake()
	{
		DontDestroyOnLoad(this);
	}
	
	public virtual void Main()
	{
		Manager = (Item)FindObjectOfType(typeof(Item));
		
		if (Manager == null)
		{
			Debug.Log("Could not locate the Item Manager.");
		}
	}
}
