/*
 * Drives one score through the manager's two queues. AddScore puts it on the process queue, the
 * friends' board reply moves it to the upload queue, and the sethighscore reply empties that
 * queue.
 */
using System.Collections.Generic;
using Drasania.Net;
using SharpUnit;

// A new local score is checked against the friends' board, uploaded with the friends it passed,
// and merged into the cached board the manager hands out.
public class LeaderboardManager_Test : TestingWWWTestCase
{
    [UnitTest]
    public void TestUploadAndCache()
    {
        var user = new User("-me-", "-password-", "me", "Me", null);
        var manager = new LeaderboardManager("-game-", "-version-", "-platform-", "-protocolVersion-", user);
        manager.AddScore(new List<string> { "-lm-b1-" }, new List<string> { "Track" }, null, 50000);
        // The score is queued at once, before any request has been answered.
        Assert.Equal(1, manager.processQueueSize);

        Answer(manager.Poll, "getfollowingleaderboard", new Dictionary<string, object> { { "boardId", "-lm-b1-" } },
            @"{""result"": ""SUCCESS"", ""highscores"": [{""userId"": ""-me-"", ""score"": 60000}, {""userId"": ""-u2-"", ""score"": 55000}, {""userId"": ""-u3-"", ""score"": 40000}]}");
        Assert.Equal(1, manager.uploadQueueSize);
        Answer(manager.Poll, "sethighscore", new Dictionary<string, object> { { "score", 50000 }, { "passedUserIds", new List<object> { "-u2-" } } },
            @"{""result"": ""SUCCESS"", ""invalid"": false}");
        Assert.Equal(0, manager.uploadQueueSize);
        Assert.Equal("-lm-b1-", manager.lastUploadedBoardId);

        var cached = manager.FetchFriendLeaderboard("-lm-b1-");
        Assert.Equal(3, cached.Get().Count);
        // The cached board keeps its three entries but holds the player at 50000, the uploaded
        // score, not the 60000 the server sent.
        Assert.Equal(50000, cached.Get().GetScore("-me-").score);
    }
}
