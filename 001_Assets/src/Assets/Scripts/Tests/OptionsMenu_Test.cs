using SharpUnit;
using UnityEngine;

public class OptionsMenu_Test : GameTestCase
{
	bool invertControls;

	public override void SetUp()
	{
		EngineHost.Reset();
		// Each test flips this setting, so it is saved here and put back in TearDown.
		invertControls = Config.instance.invertControls;
	}

	public override void TearDown()
	{
		Config.instance.invertControls = invertControls;
		EngineHost.Reset();
	}

	// Flipping the controls during a race puts the race's throttle and brake on the other side.
	[UnitTest]
	public void TestFlipControlsInRace()
	{
		Transform throttle = MonoSingleton<GameSystem>.instance.hud.transform.Find("throttleControls");
		// The throttle starts on the side that matches the current setting, -100 when not inverted
		// and 100 when inverted; flipping must mirror its x.
		throttle.localPosition = new Vector3(invertControls ? 100f : -100f, 0f, 0f);
		MonoSingleton<MenuSystem>.instance.Push("Options");
		Frames(3);
		GameObject.Find("MenuSystem/Options").SendMessage("OnClickFlipControls");
		Assert.Equal(!invertControls, Config.instance.invertControls);
		Assert.Equal(invertControls ? -100f : 100f, throttle.localPosition.x);
	}

	// Restoring the purchases; the store stand-in has nothing to give back, and says it is done.
	[UnitTest]
	public void TestRestorePurchases()
	{
		MonoSingleton<MenuSystem>.instance.Push("Options");
		Frames(3);
		GameObject.Find("MenuSystem/Options").SendMessage("OnClickRestorePurchases");
		Frames(3);
		Assert.Equal("All purchases restored!", GameObject.Find("PopupSystem/MessagePopup/messageLabel").GetComponent<UILabel>().text);
	}

	// The Back button Menu.Start adds to the options calls their OnClickBack: the settings are saved, the menu leaves.
	[UnitTest]
	public void TestBackButton()
	{
		MonoSingleton<MenuSystem>.instance.Push("MainMenu", "Options");
		Frames(3);
		// Set before Back, so the save that Back triggers has this key to write.
		PlayerPrefs.SetInt("invertControls", 1);
		UICamera.Notify(GameObject.Find("MenuSystem/Options/Back/Button"), "OnClick", null);
		// Waits until Options has popped and the transition has ended, leaving only MainMenu.
		FramesUntil(() => MonoSingleton<MenuSystem>.instance.Count == 1 && !MonoSingleton<MenuSystem>.instance.IsTransitioning());
		Assert.Equal(1, MonoSingleton<MenuSystem>.instance.Count);
		// The key showing up in the JSON file under the persistent data path proves that Back
		// saved the settings.
		Assert.True(System.IO.File.ReadAllText(System.IO.Path.Combine(Application.persistentDataPath, "PlayerPrefs.json")).Contains("invertControls"));
	}
}
