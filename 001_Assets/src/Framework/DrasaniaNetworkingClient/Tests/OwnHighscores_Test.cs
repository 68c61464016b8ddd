using System.Collections.Generic;
using Drasania.Net;
using SharpUnit;

// The player's own highscores on several boards, kept for the next call.
public class OwnHighscores_Test : TestingWWWTestCase
{
    [UnitTest]
    public void TestGetHighscores()
    {
        var client = new AuthenticatedClient("-game-", "-version-", "-platform-", "-protocolVersion-", new User("-userId-", "-password-", "-username-", "-name-", null));
        var boardIds = new List<string> { "-own-b1-", "-own-b2-" };
        List<Highscore> result = null;
        // The first call has nothing cached, so it returns an empty list and sends the request.
        Assert.Equal(0, Highscore.GetHighscores(client, boardIds, r => result = r).Count);

        Answer(client.Poll, "gethighscores", new Dictionary<string, object> { { "boardIds", new List<object> { "-own-b1-", "-own-b2-" } } },
            @"{""result"": ""SUCCESS"", ""highscores"": [{""boardId"": ""-own-b1-"", ""score"": 61000, ""attempts"": 4}]}");

        Assert.Equal(1, result.Count);
        Assert.Equal(4, result[0].attempts);
        // No request is answered here, so the entry must come from the cache the first call
        // filled.
        var cached = Highscore.GetHighscores(client, boardIds, r => {});
        Assert.Equal(1, cached.Count);
        Assert.Equal(61000, cached[0].score);
        // Another user's scores on the same boards are not the cached ones.
        Assert.Equal(0, Highscore.GetHighscores(client, boardIds, "-other-", r => {}, null).Count);
    }
}
