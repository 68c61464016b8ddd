using Drasania.Net;

/// <summary>
/// Test helper: brings a FacebookFriendManager to a finished friends fetch (friends -fbId1- and -fbId2-)
/// through its own request, answered by the TestingWWW the test set up.
/// </summary>
public static class FacebookFriendManager_Test
{
    public static void CompleteUpdate(FacebookFriendManager friendManager)
    {
        friendManager.StartUpdateFacebookFriends(null, null);
        // The cast needs the test to have set TestingWWW as the request type.
        var www = (TestingWWW)HTTPRequestHandler.latestWww;
        www.text = @"{""data"": [{""id"": ""-fbId1-"", ""name"": ""-name1-""}, {""id"": ""-fbId2-"", ""name"": ""-name2-""}]}";
        www.isDone = true;
        // The reply is complete, so Poll reads it and the fetch is finished.
        friendManager.Poll();
    }
}
