using Drasania.Net;
using SharpUnit;
using UnityEngine;

// When Twitter refuses the token the player is logged out of Twitter but stays connected, so the game
// retries and asks for a login to mend it.
public class TurboNet_Test : TestCase
{
	public override void SetUp()
	{
		EngineHost.Reset();
	}

	public override void TearDown()
	{
		// Disconnecting keeps the connected user from carrying into the next test.
		MonoSingleton<TurboNet>.instance.DisconnectUser();
		EngineHost.Reset();
	}

	[UnitTest]
	public void TestRefusedTwitterTokenLogsOutOfTwitter()
	{
		TurboNet turboNet = MonoSingleton<TurboNet>.instance;
		turboNet.ConnectUser(new User("u1", "secret", "rider", "Rider", new TwitterCredentials("42", "rider", "tw-42", "s")));
		Assert.True(turboNet.IsAuthenticationIntact());
		// The refused-token message with code 89 is answered with a retry, and the Twitter login
		// is dropped.
		Assert.Equal(FailureAction.Retry, turboNet.HandleTwitterFailure("Invalid or expired token.", 89));
		Assert.False(turboNet.IsLoggedIn<TwitterCredentials>());
		Assert.True(turboNet.IsAuthenticated());
		Assert.False(turboNet.IsAuthenticationIntact());
	}
}
