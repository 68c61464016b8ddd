/*
 * Checks that, after an engine reset, authenticating the local player runs the manager's callback
 * within one frame and sets a device-based identifier and a blank alias; TearDown clears that
 * static callback.
 */
using SharpUnit;
using UnityEngine;

public class GameService_Test : TestCase
{
	public override void SetUp()
	{
		EngineHost.Reset();
	}

	public override void TearDown()
	{
		GameService.Manager.playerAuthenticated = null;
		EngineHost.Reset();
	}

	[UnitTest]
	public void TestAuthenticateSignsInTheDevice()
	{
		bool authenticated = false;
		GameService.Manager.playerAuthenticated = () => authenticated = true;
		GameService.Binding.AuthenticateLocalPlayer();
		EngineHost.RunFrame();
		Assert.True(authenticated && GameService.Binding.isPlayerAuthenticated);
		Assert.Equal(SystemInfo.deviceUniqueIdentifier + "renbemex", GameService.Binding.playerIdentifier);
		Assert.Equal(" ", GameService.Binding.playerAlias);
	}
}
