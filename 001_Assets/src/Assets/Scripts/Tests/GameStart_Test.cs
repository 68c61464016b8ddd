using System;
using SharpUnit;
using UnityEngine;

public class GameStart_Test : TestCase
{
	public override void SetUp()
	{
		EngineHost.Reset();
	}

	public override void TearDown()
	{
		EngineHost.Reset();
	}

	[UnitTest]
	public void TestStartOpensMainMenu()
	{
		Game.Start();
		// Five frames let the menu scene load and the main menu be pushed.
		for (int i = 0; i < 5; i++)
		{
			EngineHost.RunFrame();
		}
		Assert.Equal(Scenes.menuScene, Application.loadedLevelName);
		Assert.Equal(1, MonoSingleton<MenuSystem>.instance.Count);
		Assert.NotNull(GameObject.Find("MenuSystem/MainMenu"));
	}

	// The game started with a setting: the Gumbler match or the Swrve message it names.
	static void StartWith(string setting, string value)
	{
		// The setting is read as the game starts, and it is cleared afterwards so later starts go
		// without it.
		Environment.SetEnvironmentVariable(setting, value);
		Game.Start();
		for (int i = 0; i < 5; i++)
		{
			EngineHost.RunFrame();
		}
		Environment.SetEnvironmentVariable(setting, null);
	}

	// A match the Gumbler app opened the game with is offered at once.
	[UnitTest]
	public void TestGumblerMatchIsOffered()
	{
		StartWith("GUMBLER_MATCH", "id=7&seed=42&stake=5&currency=USD&pot=10&opponent=Bob");
		Assert.Equal("Challenge", GameObject.Find("PopupSystem/MessagePopup/captionLabel").GetComponent<UILabel>().text);
	}

	// A match left racing (the game ended after "report ongoing") is lost at the next start.
	[UnitTest]
	public void TestUnfinishedGumblerMatchIsLostAtTheNextStart()
	{
		StartWith("GUMBLER_MATCH", "id=8&seed=42&stake=5&currency=USD&pot=10&opponent=Bob");
		// Yes starts the match. The reset then ends the game while it is still racing.
		UICamera.Notify(GameObject.Find("PopupSystem/MessagePopup/Yes"), "OnClick", null);
		EngineHost.Reset();
		// The same match id 8 is given again at the next start.
		StartWith("GUMBLER_MATCH", "id=8&seed=42&stake=5&currency=USD&pot=10&opponent=Bob");
		Assert.Equal("Lose", GameObject.Find("PopupSystem/MessagePopup/captionLabel").GetComponent<UILabel>().text);
		UICamera.Notify(GameObject.Find("PopupSystem/MessagePopup/" + Language.Get("OK")), "OnClick", null);
		// OK settles the old result, so none is left over.
		Assert.False(Gumbler.hasOldMatchResult());
	}

	// The button of a Swrve message reaches the game's listener: "rockets" opens the rocket shop.
	[UnitTest]
	public void TestSwrveMessageButton()
	{
		StartWith("SWRVE_MESSAGE", "rockets");
		UICamera.Notify(GameObject.Find("SwrveMessage/Button"), "OnClick", null);
		EngineHost.RunFrame();
		Assert.NotNull(GameObject.Find("PopupSystem/BuyRockets"));
	}
}
