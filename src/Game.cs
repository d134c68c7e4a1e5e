using UnityEngine;

/// <summary>
/// The arena a fight takes place in; a win unlocks it.
/// </summary>
[System.Serializable]
public class BattleArena
{
	public bool Unlocked;
}

/// <summary>
/// Persistent state shared by every screen, on the HeroTime object: the two fighters, the mode, the
/// coins and the battle's per-round values.
/// </summary>
[System.Serializable]
public class Game : MonoBehaviour
{
	[System.NonSerialized]
	public static Game Manager;
	
	[System.NonSerialized]
	public static GameModes Mode;
	[System.NonSerialized]
	public static int P1Index, P2Index, SelectedItemIndex;
	[System.NonSerialized]
	public static int Coins, CoinsGained;
	[System.NonSerialized]
	public static bool isConnected, isCameraReady;
	[System.NonSerialized]
	public static MapStates MapState;
	[System.NonSerialized]
	public static DialogueStates DialogueState;
	[System.NonSerialized]
	public static BattleArena BattleArena = new BattleArena();
	
	// Per-round battle values, rebuilt by BattleController.
	[System.NonSerialized]
	public static ActionStates[] ActionState, CounterState;
	[System.NonSerialized]
	public static ActionStates BonusState;
	[System.NonSerialized]
	public static float P1DamageTaken, P2DamageTaken;
	[System.NonSerialized]
	public static float AttackExpGain, DefenseExpGain, BreakExpGain;
	[System.NonSerialized]
	public static int P1SpecialGained, P2SpecialGained;
	
	// Not serialized, so Character.Start can tell that no fighter was chosen yet.
	[System.NonSerialized]
	public CharacterSheet P1, P2;
	[System.NonSerialized]
	public float P1Health, P2Health;
	[System.NonSerialized]
	public int P1Special, P2Special;
	
	// Coins for each landed hit and block.
	public int CoinModifier = 10;
	// The rating is asked for once either count reaches its threshold.
	public int BattlesBeforeRating = 5;
	public int MissionsBeforeRating = 2;
	public string RatingURL;
	
	[System.NonSerialized]
	public bool isLoading;
	[System.NonSerialized]
	public bool isUIDisabled;
	
	public virtual void Awake()
	{
		DontDestroyOnLoad(this);
		// Saved by the fighter shop under the same key.
		Coins = SecurePrefs.GetInt("Coins");
	}
	
	public virtual void FadeToObject(GameObject from, GameObject to)
	{
		from.SetActiveRecursively(false);
		to.SetActiveRecursively(true);
		to.SendMessage("OnFadeTo", SendMessageOptions.DontRequireReceiver);
	}
	
	public virtual void LoadLevel(int level)
	{
		isLoading = true;
		Application.LoadLevel(level);
	}
	
	public virtual void ReloadLevel()
	{
		LoadLevel(Application.loadedLevel);
	}
	
	public virtual void OnLevelWasLoaded(int level)
	{
		isLoading = false;
	}
	
	/// <summary>
	/// Keeps the UI from taking taps until the store answers the purchase.
	/// </summary>
	public virtual void DisableUI()
	{
		isUIDisabled = true;
		Muneris.VirtualStore.VirtualStore.PurchaseFailed -= OnPurchaseFailed;
		Muneris.VirtualStore.VirtualStore.PurchaseFailed += OnPurchaseFailed;
	}
	
	public virtual void OnPurchaseFailed(string packageID)
	{
		isUIDisabled = false;
	}
	
	/// <summary>
	/// Asks for a rating once: when forced, or when the saved battle or mission count reaches its
	/// threshold. The store page stands for the platform's own prompt.
	/// </summary>
	public static void RequestRating(bool force)
	{
		if (PlayerPrefs.GetInt("RatingRequested", 0) == 1)
			return;
		
		if (force ||
			PlayerPrefs.GetInt("BattlesCompleted", 0) >= Manager.BattlesBeforeRating ||
			PlayerPrefs.GetInt("MissionsCompleted", 0) >= Manager.MissionsBeforeRating)
		{
			PlayerPrefs.SetInt("RatingRequested", 1);
			Application.OpenURL(Manager.RatingURL);
		}
	}
	
	public virtual void Main()
	{
		Manager = (Game)FindObjectOfType(typeof(Game));
		
		if (Manager == null)
		{
			Debug.Log("Could not locate the Game Manager.");
		}
	}
}
