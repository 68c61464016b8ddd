using SharpUnit;
using UnityEngine;

public class Pits_Test : GameTestCase
{
	// PIT-1/PIT-2: the bike a login unlocked is offered in the pits; equipping it makes it the player's bike.
	[UnitTest]
	public void TestEquipUnlockedBike()
	{
		GameAchievements.LoginTurboNet();
		MonoSingleton<MenuSystem>.instance.Push("Pits");
		Frames(3);
		Transform grid = GameObject.Find("MenuSystem/Pits/bikeGrid").transform;
		Assert.Equal(6, grid.childCount);
		Assert.True(grid.Find("Bike0/equipped").gameObject.activeSelf);
		Assert.True(grid.Find("Bike1/equipButton").gameObject.activeSelf);
		Assert.False(grid.Find("Bike2/equipButton").gameObject.activeSelf);

		grid.Find("Bike1").SendMessage("OnClickEquip");
		Assert.Equal(1, PublicProfile.GetMe().bikeClass);
		Assert.True(grid.Find("Bike1/equipped").gameObject.activeSelf);
		Assert.False(grid.Find("Bike0/equipped").gameObject.activeSelf);
	}

	// PIT-3: buying the next locked bike goes to the store, which never takes payment: the purchase fails.
	[UnitTest]
	public void TestBuyBikeFails()
	{
		MonoSingleton<MenuSystem>.instance.Push("Pits");
		Frames(3);
		GameObject.Find("MenuSystem/Pits/bikeGrid/Bike1").SendMessage("OnClickBuy");
		Frames(3);
		Assert.Equal(Language.Get("PurchaseFailed"), GameObject.Find("PopupSystem/MessagePopup/messageLabel").GetComponent<UILabel>().text);
		Assert.False(MonoSingleton<Purchases>.instance.IsBikePurchased(1));
	}
}
