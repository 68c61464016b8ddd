using SharpUnit;
using UnityEngine;

public class SwrveActions_Test : GameTestCase
{
	// A message gives rockets and a bike, tells the rockets owned, then opens the pits at that bike.
	[UnitTest]
	public void TestGiftRocketsAndBikeThenShop()
	{
		// The count is read first, so the check holds whatever rockets the player already owns.
		long rockets = MonoSingleton<Purchases>.instance.GetNumberOfAvailableRockets();
		AnalyticsMessageButtonListener.HandleActions("gift?rockets=5&bike=3", "spring");
		Frames(3);
		Assert.Equal("You now have " + (rockets + 5) + " rockets!", GameObject.Find("PopupSystem/MessagePopup/messageLabel").GetComponent<UILabel>().text);
		Assert.True(MonoSingleton<AchievementSystem>.instance.GetAchievement("bike3").unlocked);

		// The button is named by its localized "OK" text, so it is looked up through Language.
		UICamera.Notify(GameObject.Find("PopupSystem/MessagePopup/" + Language.Get("OK")), "OnClick", null);
		Frames(5);
		Transform bike = GameObject.Find("MenuSystem/Pits/bikeGrid/Bike3").transform;
		Assert.True(bike.Find("equipButton").gameObject.activeSelf);
		// Scrolled so that the bike's row comes where the view starts.
		Assert.Equal(-bike.localPosition.x, GameObject.Find("MenuSystem/Pits/scrollView").transform.localPosition.x);
	}
}
