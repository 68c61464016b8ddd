using SharpUnit;
using UnityEngine;

public class HUDHelperAccelerate_Test : TestCase
{
	public override void TearDown()
	{
		EngineHost.Reset();
	}

	// HUD-1: on the first tracks the "press accelerate" hint comes after half a second idle and goes on throttle.
	[UnitTest]
	public void TestHintShownWhenIdleAndHiddenOnThrottle()
	{
		GameSystem game = GameSystem.instance;
		game.currentTrackDescriptor = new TrackDescriptor(null, "track1", 2, "Track 1", null, "mountain");
		game.isLevelLoaded = true;
		game.playerBike = new GameObject("Bike").AddComponent<PlayerBike>();
		Animator hint = ((GameObject)Object.Instantiate(Resources.Load("HUDHelperAccelerate"))).GetComponent<Animator>();
		for (int i = 0; i < 5; i++)
			EngineHost.RunFrame();
		Assert.False(hint.GetBool("activate"));
		for (int i = 0; i < 15; i++)
			EngineHost.RunFrame();
		Assert.True(hint.GetBool("activate"));

		Drasania.Input.ConfigureControls(Config.JoystickType.Unknown);
		EngineHost.SetButton("Joystick Button 0", true);
		EngineHost.RunFrame();
		Assert.False(hint.GetBool("activate"));
	}
}
