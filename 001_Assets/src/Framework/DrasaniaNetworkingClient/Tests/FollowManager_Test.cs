/*
 * Two tests of FollowManager, each fed a FacebookFriendManager whose fetch ends with the friends
 * -fbId1- and -fbId2-. The first answers setfollowing, then checks that the follows reach the file
 * and that a friend's Facebook name replaces a server name. The second fails the request and
 * checks that later polls send no new one.
 */
using System.Collections.Generic;
using System.IO;
using Drasania.Net;
using SharpUnit;

// The player's Facebook friends are followed on TurboNet, and the follows are saved.
public class FollowManager_Test : TestingWWWTestCase
{
    [UnitTest]
    public void TestFollowFacebookFriends()
    {
        var path = Path.Combine(Paths.DocumentsPath, "Social", "following_test.json");
        var user = new FacebookUser("-userId-", "-password-", "-username-", "-name-", new FacebookCredentials("-fbId-", "-accessToken-", "-name-"));
        var friends = new FacebookFriendManager(user, null);
        FacebookFriendManager_Test.CompleteUpdate(friends);
        var manager = new FollowManager(path) { user = user };
        manager.SetFacebookFriendManager(friends);
        // This first Poll after the friend manager is set starts the setfollowing request with
        // both friends' Facebook ids.
        manager.Poll();

        Answer(manager.Poll, "setfollowing", new Dictionary<string, object> { { "facebookIds", new List<object> { "-fbId1-", "-fbId2-" } } },
            @"{""result"": ""SUCCESS"", ""processedUsers"": [{""userId"": ""-u1-"", ""facebookId"": ""-fbId1-""}]}");

        // A second FollowManager on the same path can only know the follows from the file. -fbId2-
        // counts as followed here even though the reply processed only -fbId1-.
        Assert.True(new FollowManager(path).IsFollowingFacebookUser("-fbId2-"), "the follows were not saved");
        string name = "-server name-";
        Assert.True(manager.SetRealNameIfFriend("-fbId2-", null, null, ref name));
        Assert.Equal("-name2-", name);
        // Removing the file lets the next run start with no follows.
        File.Delete(path);
    }

    [UnitTest]
    public void TestFailedFollowWaitsBeforeRetrying()
    {
        var user = new FacebookUser("-userId-", "-password-", "-username-", "-name-", new FacebookCredentials("-fbId-", "-accessToken-", "-name-"));
        var friends = new FacebookFriendManager(user, null);
        FacebookFriendManager_Test.CompleteUpdate(friends);
        var manager = new FollowManager(Path.Combine(Paths.DocumentsPath, "Social", "retry_test.json")) { user = user };
        manager.SetFacebookFriendManager(friends);
        manager.Poll();
        var failed = (TestingWWW)HTTPRequestHandler.latestWww;
        failed.text = @"{""result"": ""FAILED"", ""errorMessage"": ""-error-""}";
        failed.isDone = true;
        manager.Poll();
        manager.Poll();

        // latestWww is still the failed request after two more polls, so no new request went out.
        Assert.True(failed == HTTPRequestHandler.latestWww, "retried at once after a failure");
    }
}
