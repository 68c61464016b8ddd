/*
 * Logs in through login/googleplay with a player id and alias, answers with a canned reply, and
 * checks the User built from it.
 */
using System.Collections.Generic;
using Drasania.Net;
using SharpUnit;

// Logging in to TurboNet with a Google Play player id.
public class IdProviderLogin_Test : TestingWWWTestCase
{
    [UnitTest]
    public void TestGooglePlayLogin()
    {
        User user = null;
        var login = new IdProviderLogin<GooglePlayCredentials>("login/googleplay", "-game-", "-version-", "-platform-",
            new GooglePlayCredentials("-playerId-", "-alias-"), u => user = u, (s, e) => Assert.True(false, e));

        Answer(login.Poll, "login/googleplay", new Dictionary<string, object> { { "playerId", "-playerId-" }, { "name", "-alias-" } },
            @"{""result"": ""SUCCESS"", ""userId"": ""-userId-"", ""password"": ""-password-"", ""name"": ""-alias-"", ""username"": ""rider""}");

        Assert.Equal("-userId-", user.userId);
        Assert.Equal("rider", user.username);
        // The credentials given to the login stay on the returned user and are read back by their
        // type.
        Assert.Equal("-playerId-", user.GetCredentials<GooglePlayCredentials>().playerId);
    }
}
