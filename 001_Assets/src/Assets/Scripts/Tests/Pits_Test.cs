using System.Collections.Generic;
using SharpUnit;
using UnityEngine;

public class Pits_Test : GameTestCase
{
	// Meeting a bike's requirements unlocks it, so the pits offer it; equipping it makes it the player's bike.
	[UnitTest]
	public void TestEquipUnlockedBike()
	{
		AchievementSystem achievements = MonoSingleton<AchievementSystem>.instance;
		// bike1 needs both achievements: it is still locked after the first and unlocks only with
		// the second.
		achievements.GetAchievement("career_beat_4_tracks").Unlock(Achievements.DisplayMode.None);
		Assert.False(achievements.GetAchievement("bike1").unlocked);
		achievements.GetAchievement("race_against_1_country_leaderboard_players").Unlock(Achievements.DisplayMode.None);
		Assert.True(achievements.GetAchievement("bike1").unlocked);
		MonoSingleton<MenuSystem>.instance.Push("Pits");
		Frames(3);
		Transform grid = GameObject.Find("MenuSystem/Pits/bikeGrid").transform;
		// Six bike slots, with Bike0 equipped at the start.
		Assert.Equal(6, grid.childCount);
		Assert.True(grid.Find("Bike0/equipped").gameObject.activeSelf);
		Assert.True(grid.Find("Bike1/equipButton").gameObject.activeSelf);
		// Bike2 is still locked, so it has no equip button.
		Assert.False(grid.Find("Bike2/equipButton").gameObject.activeSelf);

		// Equipping sets the profile's bike class to the slot's index and moves the equipped mark
		// from Bike0 to Bike1.
		grid.Find("Bike1").SendMessage("OnClickEquip");
		Assert.Equal(1, PublicProfile.GetMe().bikeClass);
		Assert.True(grid.Find("Bike1/equipped").gameObject.activeSelf);
		Assert.False(grid.Find("Bike0/equipped").gameObject.activeSelf);
	}

	// Buying the next locked bike goes to the store, which never takes payment: the purchase fails.
	[UnitTest]
	public void TestBuyBikeFails()
	{
		MonoSingleton<MenuSystem>.instance.Push("Pits");
		Frames(3);
		GameObject.Find("MenuSystem/Pits/bikeGrid/Bike1").SendMessage("OnClickBuy");
		Frames(3);
		Assert.Equal(Language.Get("PurchaseFailed"), GameObject.Find("PopupSystem/MessagePopup/messageLabel").GetComponent<UILabel>().text);
		// The store's last error names the product that was not bought.
		Assert.Equal("No billing service: com.drasania.madskillsmotocross2.bike1 not bought", Unibiller.Errors[Unibiller.Errors.Length - 1]);
		Assert.False(MonoSingleton<Purchases>.instance.IsBikePurchased(1));
	}

	// Back from customising a colour, the pits show the bikes in it, and the cups as they are now.
	[UnitTest]
	public void TestPitsRefreshOnReturn()
	{
		MonoSingleton<MenuSystem>.instance.Push("Pits");
		Frames(3);
		MonoSingleton<MenuSystem>.instance.Push("CustomizeCharacter");
		Frames(3);
		// The click carries two hex colours, and the first one becomes the bike's first colour.
		GameObject.Find("MenuSystem/CustomizeCharacter").SendMessage("OnClickEquipColorBike", new MenuButton.ClickEvent(new List<string> { "FF0000", "00FF00" }));
		// Unlocked while the customise screen is on top, so the cup shows only if the pits refresh
		// when they are shown again.
		MonoSingleton<AchievementSystem>.instance.GetAchievement("career_beat_4_tracks").Unlock(Achievements.DisplayMode.None);
		MonoSingleton<MenuSystem>.instance.Pop();
		Frames(3);
		Transform bike1 = GameObject.Find("MenuSystem/Pits/bikeGrid/Bike1").transform;
		Assert.Equal("FF0000", ColorUtil.ColorToHex(bike1.GetComponent<PitsBikeItem>().bike.skin.GetSkinPart(BikePart.Bike).colors[0]));
		Assert.True(bike1.GetComponentsInChildren<PitsItemCup>()[0].cupEnabled.gameObject.activeSelf);
	}
}
