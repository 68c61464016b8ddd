using System;
using System.Collections.Generic;
using System.IO;
using SharpUnit;
using UnityEngine;

public class Unlocks_Test : GameTestCase
{
	// After an ace the unlocked golden frame is offered once; equipping it gilds the bike's frame.
	[UnitTest]
	public void TestGoldenFrameOfferedOnceAndEquipped()
	{
		MonoSingleton<AchievementSystem>.instance.GetAchievement("golden_bike_frame").Unlock(Achievements.DisplayMode.None);
		// Equipping only works once the offer popup exists, so the achievement is unlocked first.
		// The 3 frames let the popup come up before it is looked up by path.
		GoldenFrameUnlock.CheckAchievement(true);
		Frames(3);
		GameObject.Find("PopupSystem/GoldenFrameUnlocked").SendMessage("OnClickEquip");
		Frames(3);
		Assert.True(MonoSingleton<PrivateProfile>.instance.hasGoldenFrameEquipped);
		// Colour 2 of the Bike part is the frame colour. Equipping sets it to gold, FCD54E.
		Assert.Equal("FCD54E", ColorUtil.ColorToHex(PublicProfile.GetMe().bikeSkin.GetSkinPart(BikePart.Bike).colors[2]));
		// A second check after equipping must not offer the frame again, so the popup stack stays
		// empty.
		GoldenFrameUnlock.CheckAchievement(true);
		Frames(3);
		Assert.True(MonoSingleton<PopupSystem>.instance.IsEmpty());
	}

	// The equipped Red Bull helmet is kept in the private profile, so it is still equipped after a restart.
	[UnitTest]
	public void TestRedbullHelmetEquippedAfterRestart()
	{
		PopupSystem popups = MonoSingleton<PopupSystem>.instance;
		popups.Push(popups.CreatePopup<RedbullHelmetUnlock>("RedBullHelmetUnlocked"));
		Frames(3);
		GameObject.Find("PopupSystem/RedBullHelmetUnlocked").SendMessage("OnClickEquip");
		// Reset rebuilds the singletons, so the flag is only still set if equipping saved it.
		EngineHost.Reset();
		Assert.True(MonoSingleton<PrivateProfile>.instance.hasRedbullHelmetEquipped);
	}

	// Jam races won against jam players count for the day; the third unlocks its achievement, a lost race adds none.
	[UnitTest]
	public void TestThreeJamWinsTodayUnlock()
	{
		GameSystem game = MonoSingleton<GameSystem>.instance;
		game.gameMode = GameSystem.GameMode.Jam;
		game.opponents = new[] { new OpponentDetails(new Profile { name = "Rival" }, "rival.replay") };
		// Win, loss, win: the day's count must be 2 afterwards and not yet unlock anything.
		foreach (bool won in new[] { true, false, true })
		{
			game.didPlayerWin = won;
			GameAchievements.RaceFinished(game);
		}
		AchievementSystem achievements = MonoSingleton<AchievementSystem>.instance;
		Assert.False(achievements.GetAchievement("jam_win_against_3_players_today").unlocked);
		// A higher count of an earlier day, kept in the cloud, does not come back with a sync.
		var cloudVariables = new Dictionary<string, object> { { "jam_race_wins_today", 5L } };
		achievements.Merge(new Dictionary<string, object> { { "variables", cloudVariables } });
		// The local count stays 2 after the merge, not 5.
		Assert.Equal(2, achievements.GetVariable<int>("jam_race_wins_today", 0));
		// The third win of the day unlocks it. All wins fall on one day, so the run of consecutive
		// days is 1.
		GameAchievements.RaceFinished(game);
		Assert.True(achievements.GetAchievement("jam_win_against_3_players_today").unlocked);
		Assert.Equal(1, achievements.GetVariable<int>("jam_races_consecutive_days", 0));
	}

	// The newly unlocked division notice closes on Accelerate.
	[UnitTest]
	public void TestUnlockedDivisionClosesOnAccelerate()
	{
		SceneLoader.Load(Scenes.menuScene, null);
		Frames(3);
		MenuSystem menus = MonoSingleton<MenuSystem>.instance;
		menus.Push(menus.CreateMenu<UnlockedDivision>());
		Frames(3);
		// Under this control setup Joystick Button 0 is Accelerate. It is held for one frame, then
		// released.
		Drasania.Input.ConfigureControls(Config.JoystickType.Unknown);
		EngineHost.SetButton("Joystick Button 0", true);
		Frames(1);
		EngineHost.SetButton("Joystick Button 0", false);
		Frames(3);
		Assert.True(GameObject.Find("MenuSystem/UnlockedDivision") == null);
	}

	// The newly unlocked bike is shown with its number and equipped.
	[UnitTest]
	public void TestEquipUnlockedBike()
	{
		UnlockedBike menu = MonoSingleton<MenuSystem>.instance.CreateMenu<UnlockedBike>();
		// Bike classes count from 0 and the label counts from 1, so class 2 shows "#3".
		menu.Initialize(2);
		MonoSingleton<MenuSystem>.instance.Push(menu);
		Frames(3);
		Assert.Equal("#3", menu.transform.Find("bikeClassLabel").GetComponent<UILabel>().text);
		menu.SendMessage("OnClickEquipBike");
		Assert.Equal(2, PublicProfile.GetMe().bikeClass);
	}

	// The auto-throttle intro: choosing auto-throttle sets it and shows the race's controls.
	[UnitTest]
	public void TestAutoThrottleChosen()
	{
		// Config.instance outlives the test, so the setting is restored in finally.
		bool autoThrottle = Config.instance.useAutoThrottle;
		try
		{
			// The HUD is hidden first, so the assert below proves that OK turned it on.
			MonoSingleton<GameSystem>.instance.ShowHUD(false);
			AutoThrottleIntroPopup.Show().SendMessage("OnClickOK", new MenuButton.ClickEvent(new List<string>()));
			Assert.True(Config.instance.useAutoThrottle);
			Assert.True(MonoSingleton<GameSystem>.instance.hud.gameObject.activeSelf);
		}
		finally
		{
			Config.instance.useAutoThrottle = autoThrottle;
		}
	}

	// A customize item goes to the store, which never takes payment: the item stays locked.
	[UnitTest]
	public void TestBuyCustomizeItemIsNotPaid()
	{
		bool completed = false;
		// The completion callback must never run.
		BuyCustomizeItemPopup popup = BuyCustomizeItemPopup.Show("numbers", "bikenumbers", () => completed = true);
		Frames(3);
		popup.SendMessage("OnClickBuy");
		Frames(3);
		Assert.False(completed);
		Assert.False(MonoSingleton<Purchases>.instance.IsCustomizeItemPurchased("bikenumbers"));
		Assert.Equal(Language.Get("PurchaseFailed"), GameObject.Find("PopupSystem/MessagePopup/messageLabel").GetComponent<UILabel>().text);
	}

	// The bail-out screen shows the crash and sends a bug report.
	[UnitTest]
	public void TestBailoutReportsTheCrash()
	{
		try
		{
			// Thrown and caught so the exception carries a stack trace, as a real crash would.
			throw new InvalidOperationException("boom");
		}
		catch (Exception e)
		{
			Bailout.exception = e;
		}
		GameObject screen = new GameObject("Bailout");
		UILabel label = screen.AddComponent<UILabel>();
		screen.AddComponent<Bailout>();
		Frames(1);
		// Cleared right after the frame Bailout read it, so the static does not reach later tests.
		Bailout.exception = null;
		Assert.True(label.text.Contains("InvalidOperationException: boom"));
		string[] reports = Directory.GetFiles(Path.Combine(Paths.DocumentsPath, "BugReports"));
		Assert.Equal(1, reports.Length);
		Assert.True(File.ReadAllText(reports[0]).Contains("boom"));
	}

	// The level badge shows the level and experience, on the layer it is drawn in.
	[UnitTest]
	public void TestLevelBadgeSet()
	{
		LevelBadge badge = (UnityEngine.Object.Instantiate(GameResources.LoadPrefab("LevelBadge")) as GameObject).GetComponent<LevelBadge>();
		// Level 7, bar filled to 0.25, drawn on layer 5.
		badge.Set(7, 0.25f, 5);
		Assert.Equal("7", badge.transform.Find("levelLabelBig").GetComponent<UILabel>().text);
		Assert.Equal(0.25f, badge.transform.Find("newExpBar").GetComponent<UISprite>().fillAmount);
		Assert.Equal(5, badge.transform.Find("levelLabelBig").gameObject.layer);
	}
}
