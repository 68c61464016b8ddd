using SharpUnit;
using UnityEngine;

public class HUDHelperAccelerate_Test : GameTestCase
{
	// In a race the HUD's "press accelerate" hint comes after five seconds idle and goes on throttle.
	[UnitTest]
	public void TestHintShownWhenIdleAndHiddenOnThrottle()
	{
		// With auto-throttle off, the bike stays idle until the button is pressed.
		Config.instance.useAutoThrottle = false;
		GameSystem.StartLevel(GameSystem.GameMode.Career, Divisions.instance.divisions[0].tracks[0]);
		Frames(3);
		Animator hint = MonoSingleton<GameSystem>.instance.hud.GetComponentInChildren<HUDHelperAccelerate>().GetComponent<Animator>();
		// The hint is still off 143 frames after the start and on by 163, so the idle threshold
		// lies between the two.
		Frames(140);
		Assert.False(hint.GetBool("activate"));
		Frames(20);
		Assert.True(hint.GetBool("activate"));

		// Controls are configured so that Joystick Button 0 is the throttle.
		Drasania.Input.ConfigureControls(Config.JoystickType.Unknown);
		EngineHost.SetButton("Joystick Button 0", true);
		EngineHost.RunFrame();
		Assert.False(hint.GetBool("activate"));
	}
}
