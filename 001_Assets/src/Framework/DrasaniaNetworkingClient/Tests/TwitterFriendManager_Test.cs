/*
 * Fetches a Twitter user's friends over two list pages answered by the test. The first page's
 * next_cursor_str 99 makes the manager ask for cursor=99. The second page's 0 ends the update, and
 * only then does the callback report a change.
 */
using Drasania.Net;
using SharpUnit;

// The player's Twitter friends, fetched page by page from the Twitter API.
public class TwitterFriendManager_Test : TestingWWWTestCase
{
    private void Answer(TwitterFriendManager manager, string expectedUrlPart, string json)
    {
        var www = (TestingWWW)HTTPRequestHandler.latestWww;
        // Every request must go to Twitter's API and contain the expected path and query.
        Assert.True(www.url.StartsWith(TwitterRequestHandler.apiUrl) && www.url.Contains(expectedUrlPart), "Unexpected request " + www.url);
        www.text = json;
        www.isDone = true;
        manager.Poll();
    }

    [UnitTest]
    public void TestUpdateFriends()
    {
        var user = new TwitterUser("-userId-", "-password-", "-username-", "-name-", new TwitterCredentials("42", "me", "tw-42", "-secret-"));
        var manager = new TwitterFriendManager(user);
        bool updated = false;
        // Any failure callback fails the test.
        manager.StartUpdateFriends((m, changed) => updated = changed, m => Assert.True(false));

        Answer(manager, "friends/list.json?user_id=42&skip_status=true",
            @"{""users"": [{""id"": 7, ""screen_name"": ""ann""}], ""next_cursor_str"": ""99"", ""previous_cursor_str"": ""0""}");
        // Nothing is reported yet, because cursor 99 still has a page to fetch.
        Assert.False(updated);
        Answer(manager, "friends/list.json?user_id=42&cursor=99",
            @"{""users"": [{""id"": 8, ""screen_name"": ""bob""}], ""next_cursor_str"": ""0"", ""previous_cursor_str"": ""99""}");

        Assert.True(updated);
        // Friends 7 and 8 are kept from both pages.
        Assert.Equal(2, manager.GetFriendIds().Count);
        Assert.Equal("bob", manager.GetFriendName("8"));
    }
}
