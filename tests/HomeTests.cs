/*
 * Drives the home level through typed input lines and checks its panel switching, the fighter shop
 * and the coin shop. Each test starts from Play's fresh boot and loads level 10. Restart shows
 * where a purchase survives a quit and reboot. The coin-shop test changes a static store event and
 * cargo entry, and must undo both itself.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

public class HomeTests : Play
{
	/// <summary>
	/// Stores the sender of the last OnNotice call, so the test can see which object told
	/// ShopControl about the refused purchase.
	/// </summary>
	class ShopNotice : MonoBehaviour
	{
		public GameObject from;
		public void OnNotice(GameObject sender) { from = sender; }
	}

	[Fact]
	public void HomeScreenSwitchesPanelsAndExitsToTheMenu()
	{
		Type("HeroTime LoadLevel 10", "BenHome HomeToItemsList");
		Assert.True(GameObject.Find("ItemList") && !GameObject.Find("BenHome"));
		Type("ItemList ItemListBack", "BenHome HomeToAlienList");
		Assert.True(GameObject.Find("AlienList") && !GameObject.Find("ItemList"));
		Type("AlienList AlienListBack");
		Assert.True(GameObject.Find("BenHome") && !GameObject.Find("AlienList"));
		Type("BenHome OnExit");
		Assert.Equal(Scenes.Menu, Application.loadedLevel);
	}

	[Fact]
	public void FighterShopSellsTheSelectedFighterAtTheSelectedItemsPrice()
	{
		Game.Coins = 120;
		Type("HeroTime LoadLevel 10", "BenHome HomeToAlienList", "AlienList OnItemSelect 1", "AlienList OnCharacterSelect 5");
		Assert.Equal(new[] { "Item1", "100", "Item1 Portrait" }, Texts("Name", "Price"));
		// With 120 coins and item 1 priced at 100, buying leaves 20. Restart shows the unlock of
		// fighter 5 was saved, and fighter 6 staying locked shows only the selected fighter
		// changed.
		Type("AlienList OnBuyCharacter");
		Restart();

		Assert.Equal(20, Game.Coins);
		Assert.True(Character.Manager.Characters[5].Unlocked);
		Assert.False(Character.Manager.Characters[6].Unlocked);
	}

	[Fact]
	public void FighterZeroBuysEveryFighter()
	{
		Game.Coins = 50;
		Type("HeroTime LoadLevel 10", "BenHome HomeToAlienList", "AlienList OnItemSelect 0", "AlienList OnCharacterSelect 0", "AlienList OnBuyCharacter");
		Restart();

		Assert.All(Character.Manager.Characters, sheet => Assert.True(sheet.Unlocked));
	}

	[Fact]
	public void TooFewCoinsChangeNothingAndAskShopControlForANotice()
	{
		// 99 is one coin short of item 1's price of 100.
		Game.Coins = 99;
		Type("HeroTime LoadLevel 10", "BenHome HomeToAlienList", "AlienList OnItemSelect 1", "AlienList OnCharacterSelect 5");
		GameObject control = new GameObject("ShopControl");
		control.tag = "ShopControl";
		ShopNotice notice = control.AddComponent<ShopNotice>();
		Type("AlienList OnBuyCharacter");

		Assert.Equal(99, Game.Coins);
		Assert.False(Character.Manager.Characters[5].Unlocked);
		Assert.False(SecurePrefs.HasKey("Coins"));
		Assert.Same(GameObject.Find("AlienList"), notice.from);
	}

	[Fact]
	public void CoinShopAsksTheStoreForThePackageOrPromotionAndStaysUnpaid()
	{
		List<string> asked = new List<string>();
		System.Action<string> answer = asked.Add;
		// PurchaseFailed is static, so the finally block must unsubscribe and clear Cargo, or the
		// handler and promotion flag would reach later tests.
		Muneris.VirtualStore.VirtualStore.PurchaseFailed += answer;
		try
		{
			Game.Coins = 40;
			Type("HeroTime LoadLevel 10", "BenHome HomeToItemsList");
			// With the store unreachable, this GetCoins 2 asks for nothing: the asked list starts
			// at the reachable call below.
			StandIn.Reachable = false;
			Type("ItemList GetCoins 2");
			StandIn.Reachable = true;
			Type("ItemList GetCoins 2", "ItemList GetCoins 0");
			// The promotion flag turns the request for package 2 into promo2, while packages 0 and
			// 6 are still asked for by name.
			Muneris.Muneris.Cargo["HasPromotion"] = "1";
			Type("ItemList GetCoins 2", "ItemList GetCoins 0", "ItemList GetCoins 6");
			Game.Coins = 77;
			Type("wait 0.1");
		}
		finally
		{
			Muneris.VirtualStore.VirtualStore.PurchaseFailed -= answer;
			Muneris.Muneris.Cargo.Clear();
		}

		Assert.Equal(new[] { "package2", "package0", "promo2", "package0", "package6" }, asked);
		Assert.False(Game.Manager.isUIDisabled);
		Assert.Equal("77", Text("Coins"));
	}

	static string[] Texts(string name, string price)
	{
		return new[] { Text(name), Text(price), ((UISprite)GameObject.Find("Pic").GetComponent(typeof(UISprite))).spriteName };
	}
}
