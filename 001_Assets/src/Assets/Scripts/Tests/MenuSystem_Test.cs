/*
 * Drives the menu and popup stacks through whole frames: it pushes menus, answers an alert with a
 * simulated click and backs out with Escape. After each step it checks which menu is active and
 * which UI camera takes input. Every test starts and ends with an engine reset, so stacks and
 * singletons never carry over between tests.
 */
using SharpUnit;
using UnityEngine;

public class MenuSystem_Test : GameTestCase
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
	public void TestPushPopAndBack()
	{
		MenuSystem menus = MonoSingleton<MenuSystem>.instance;
		Menu first = menus.CreateMenu<Menu>();
		Menu second = menus.CreateMenu<Menu>();
		menus.Push(first);
		menus.Push(second);
		// The push transitions need frames to finish; only after them is the first menu hidden and
		// the second shown.
		Frames(3);
		Assert.Equal(2, menus.Count);
		Assert.False(first.gameObject.activeSelf);
		Assert.True(second.gameObject.activeSelf);

		string chosen = null;
		Alert.Show("Sure?", Alert.Type.YesNo, delegate(MessagePopup popup, string action) { chosen = action; });
		Frames(3);
		UICamera.Notify(GameObject.Find("PopupSystem/MessagePopup/Yes"), "OnClick", null);
		Frames(3);
		Assert.Equal("是", chosen);
		Assert.True(MonoSingleton<PopupSystem>.instance.IsEmpty());

		Alert.Show("Hello");
		Frames(3);
		PressEscape();
		Assert.True(MonoSingleton<PopupSystem>.instance.IsEmpty());
		Assert.Equal(2, menus.Count);

		PressEscape();
		Assert.Equal(1, menus.Count);
		Assert.True(first.gameObject.activeSelf);
		// Popping the top menu destroys it, and a destroyed Unity object converts to false.
		Assert.False(second);
	}

	// Menus take no taps while one comes in or a popup is open, popups none while one comes in or input is blocked.
	[UnitTest]
	public void TestInputBlocking()
	{
		MenuSystem menus = MonoSingleton<MenuSystem>.instance;
		UICamera menuCamera = menus.GetComponent<UICamera>();
		menus.Push(menus.CreateMenu<Menu>());
		Assert.False(menuCamera.enabled);
		Frames(3);
		Assert.True(menuCamera.enabled);

		Alert.Show("Hello");
		UICamera popupCamera = MonoSingleton<PopupSystem>.instance.GetComponent<UICamera>();
		Assert.False(popupCamera.enabled);
		Frames(3);
		Assert.True(popupCamera.enabled);
		Assert.False(menuCamera.enabled);
		MasterInput.EnablePopupBlocksAllInput();
		Assert.False(popupCamera.enabled);
		MasterInput.DisablePopupBlocksAllInputNextFrame();
		Frames(1);
		Assert.True(popupCamera.enabled);

		PressEscape();
		Assert.True(menuCamera.enabled);
	}

	/// <summary>
	/// Holds Escape for exactly one frame so it reads as a single press, then runs three frames so
	/// the resulting transition completes.
	/// </summary>
	static void PressEscape()
	{
		EngineHost.SetKey(KeyCode.Escape, true);
		EngineHost.RunFrame();
		EngineHost.SetKey(KeyCode.Escape, false);
		Frames(3);
	}
}
