/*
 * Tests three follow calls of AuthenticatedClient, each answered with a canned reply. isfollowing
 * yields a map of user id to a followed flag, and setfollowing yields the processed users with
 * their Facebook ids. A WRONG_PARAMETERS reply to setunfollowed reaches the failure callback with
 * that status.
 */
using System.Collections.Generic;
using Drasania.Net;
using SharpUnit;

// Whom the player follows, through AuthenticatedClient.
public class FollowState_Test : TestingWWWTestCase
{
    private AuthenticatedClient client;

    /// <summary>
    /// Each test builds its own client, logged in as a plain User whose credentials are null.
    /// </summary>
    public override void SetUp()
    {
        base.SetUp();
        client = new AuthenticatedClient("-game-", "-version-", "-platform-", "-protocolVersion-", new User("-userId-", "-password-", "-username-", "-name-", null));
    }

    [UnitTest]
    public void TestIsFollowing()
    {
        Dictionary<string, bool> result = null;
        // The user ids come after the two callbacks and are sent as the userIds list.
        client.IsFollowing(r => result = r, (s, e) => Assert.True(false, e), "-u1-", "-u2-");
        Answer(client.Poll, "isfollowing", new Dictionary<string, object> { { "userIds", new List<object> { "-u1-", "-u2-" } } },
            @"{""result"": ""SUCCESS"", ""isFollowing"": {""-u1-"": true, ""-u2-"": false}}");
        Assert.True(result["-u1-"]);
        Assert.False(result["-u2-"]);
    }

    [UnitTest]
    public void TestSetFollowing()
    {
        List<AuthenticatedClient.ProcessedUser> result = null;
        client.SetFollowing(r => result = r, (s, e) => Assert.True(false, e), "-u1-");
        Answer(client.Poll, "setfollowing", new Dictionary<string, object> { { "userIds", new List<object> { "-u1-" } } },
            @"{""result"": ""SUCCESS"", ""processedUsers"": [{""userId"": ""-u1-"", ""facebookId"": ""-fb1-""}]}");
        Assert.Equal(1, result.Count);
        Assert.Equal("-fb1-", result[0].facebookId);
    }

    [UnitTest]
    public void TestSetUnfollowed()
    {
        ResponseStatus? failure = null;
        // The success callback fails the test, so only the failure path may run. failure stays
        // null if neither callback runs.
        client.SetUnfollowed("-u1-", () => Assert.True(false), (s, e) => failure = s);
        Answer(client.Poll, "setunfollowed", new Dictionary<string, object> { { "userId", "-u1-" } },
            @"{""result"": ""WRONG_PARAMETERS"", ""errorMessage"": ""not followed""}");
        Assert.True(failure == ResponseStatus.WRONG_PARAMETERS);
    }
}
