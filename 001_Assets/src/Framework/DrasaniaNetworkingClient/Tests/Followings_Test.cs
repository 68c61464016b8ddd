/*
 * Loads the followed users in two pages. The first getfollowing asks for 50 a page with no cursor,
 * its nextPageCursor makes the next request ask from -page2-, and a reply without a cursor ends
 * the load.
 */
using System.Collections.Generic;
using System.IO;
using Drasania.Net;
using SharpUnit;

// The users the player follows, fetched page by page.
public class Followings_Test : TestingWWWTestCase
{
    [UnitTest]
    public void TestRefreshPages()
    {
        var user = new FacebookUser("-userId-", "-password-", "-username-", "-name-", new FacebookCredentials("-fbId-", "-accessToken-", "-name-"));
        var friends = new FacebookFriendManager(user, null);
        FacebookFriendManager_Test.CompleteUpdate(friends);
        var followManager = new FollowManager(Path.Combine(Paths.DocumentsPath, "no_follows.json"));
        followManager.SetFacebookFriendManager(friends);
        var followings = new Followings(user, followManager, null);
        followings.Refresh();

        Answer(followings.Poll, "getfollowing", new Dictionary<string, object> { { "pageSize", 50 }, { "cursor", null } },
            @"{""result"": ""SUCCESS"", ""nextPageCursor"": ""-page2-"", ""followedUsers"": [
                {""userId"": ""-u1-"", ""username"": ""ann"", ""level"": 3, ""experienceProgress"": 0.5},
                {""userId"": ""-u2-"", ""level"": 1, ""experienceProgress"": 0}]}");
        // After one page, with a next cursor given, the list is not loaded yet.
        Assert.False(followings.isLoaded);
        Answer(followings.Poll, "getfollowing", new Dictionary<string, object> { { "cursor", "-page2-" } },
            @"{""result"": ""SUCCESS"", ""followedUsers"": [
                {""userId"": ""-u3-"", ""username"": ""bob"", ""name"": ""b"", ""facebookId"": ""-fbId1-"", ""level"": 2, ""experienceProgress"": 0.1}]}");

        Assert.True(followings.isLoaded);
        Assert.Equal(2, followings.followedUsers.Count);
        // Count 2 with -u2- absent: of the three users sent, the entry with no username is the one
        // left out.
        Assert.Null(followings.GetUser("-u2-"));
        // -u3- carries facebookId -fbId1-, a Facebook friend, so the friend manager's -name1- wins
        // over the name b sent by the server.
        Assert.Equal("-name1-", followings.GetUser("-u3-").name);
    }
}
