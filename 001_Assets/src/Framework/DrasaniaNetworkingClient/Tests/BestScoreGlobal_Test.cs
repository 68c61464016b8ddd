/*
 * Asks for the best scores of two boards, answers the getbestscores request with a canned reply,
 * and checks the list that reaches the success callback. The failure callback fails the test with
 * its message.
 */
using System.Collections.Generic;
using Drasania.Net;
using SharpUnit;

// The best score of several boards.
public class BestScoreGlobal_Test : TestingWWWTestCase
{
    [UnitTest]
    public void TestGetBestScores()
    {
        var client = new Client("-game-", "-version-", "-platform-", "-protocolVersion-");
        List<BestScoreGlobal> result = null;
        BestScoreGlobal.GetBestScores(client, new[] { "-b1-", "-b2-" }, r => result = r, (s, e) => Assert.True(false, e));

        Answer(client.Poll, "getbestscores", new Dictionary<string, object> { { "boardIds", new List<object> { "-b1-", "-b2-" } } },
            @"{""result"": ""SUCCESS"", ""bestScores"": [{""userId"": ""-u1-"", ""board"": ""-b1-"", ""username"": ""ann"", ""score"": 61000},
            {""userId"": ""-u2-"", ""board"": ""-b2-"", ""score"": 72000, ""secondaryScore"": 5}]}");

        Assert.Equal(2, result.Count);
        Assert.Equal("ann", result[0].username);
        Assert.Equal(72000, result[1].score);
        // secondaryScore is nullable. The second entry carries it and the first does not, so
        // .Value here throws if parsing lost it.
        Assert.Equal(5, result[1].secondaryScore.Value);
    }
}
