/*
 * Checks that a User keeps credentials per credential type, using both a FacebookUser and a
 * TwitterUser. LogOut, IsLoggedIn and GetCredentials are all keyed by the type argument, and
 * MergeIn brings another user's credentials in.
 */
using SharpUnit;
using Drasania.Net;

public class User_Test : TestCase
{
    private User _this;

    public override void SetUp()
    {
    }

    public override void TearDown()
    {
        _this = null;
    }

    [UnitTest]
    public void TestLogOut()
    {
        _this = new FacebookUser("-userId-", "-password-", "-username-", "-name-", new FacebookCredentials("-fbId-", "-accessToken-", "-name-"));
        // LogOut returns true only when it removed credentials of that type; the repeated call
        // below finds none left and returns false.
        Assert.True(_this.LogOut<FacebookCredentials>());
        Assert.False(_this.IsLoggedIn<FacebookCredentials>());
        Assert.False(_this.LogOut<FacebookCredentials>());

        _this = new TwitterUser("-userId-", "-password-", "-username-", "-name-", new TwitterCredentials("-twId-", "-twitterHandle-", "-accessToken-", "-accessTokenSecret-"));
        Assert.True(_this.LogOut<TwitterCredentials>());
        Assert.False(_this.IsLoggedIn<TwitterCredentials>());
        Assert.False(_this.LogOut<TwitterCredentials>());
    }

    [UnitTest]
    public void TestIsLoggedIn()
    {
        _this = new FacebookUser("-userId-", "-password-", "-username-", "-name-", new FacebookCredentials("-fbId-", "-accessToken-", "-name-"));
        // A user built with credentials counts as logged in for that type straight away, with no
        // separate login step.
        Assert.True(_this.IsLoggedIn<FacebookCredentials>());
        _this.LogOut<FacebookCredentials>();
        Assert.False(_this.IsLoggedIn<FacebookCredentials>());

        _this = new TwitterUser("-userId-", "-password-", "-username-", "-name-", new TwitterCredentials("-twId-", "-twitterHandle-", "-accessToken-", "-accessTokenSecret-"));
        Assert.True(_this.IsLoggedIn<TwitterCredentials>());
        _this.LogOut<TwitterCredentials>();
        Assert.False(_this.IsLoggedIn<TwitterCredentials>());
    }

    [UnitTest]
    public void TestGetCredentials()
    {
        _this = new FacebookUser("-userId-", "-password-", "-username-", "-name-", new FacebookCredentials("-fbId-", "-accessToken-", "-name-"));
        Assert.Equal("-accessToken-", _this.GetCredentials<FacebookCredentials>().accessToken);
        _this.LogOut<FacebookCredentials>();
        // After logout the credentials of that type are gone, so GetCredentials yields null rather
        // than the old token.
        Assert.Null(_this.GetCredentials<FacebookCredentials>());

        _this = new TwitterUser("-userId-", "-password-", "-username-", "-name-", new TwitterCredentials("-twId-", "-twitterHandle-", "-accessToken-", "-accessTokenSecret-"));
        Assert.Equal("-accessToken-", _this.GetCredentials<TwitterCredentials>().accessToken);
        _this.LogOut<TwitterCredentials>();
        Assert.Null(_this.GetCredentials<TwitterCredentials>());
    }

    [UnitTest]
    public void TestMerge()
    {
        _this = new FacebookUser("-userId-", "-password-", "-username-", "-name-", new FacebookCredentials("-fbId-", "-accessToken-", "-name-"));
        User otherUser = new FacebookUser("-userId-", "-password-", "-username-", "-name-", new FacebookCredentials("-fbId-", "-accessToken-2-", "-name-"));
        // Both users hold FacebookCredentials, so the merged-in set replaces the existing one: the
        // token goes from "-accessToken-" to "-accessToken-2-".
        _this.MergeIn(otherUser);
        Assert.Equal("-accessToken-2-", _this.GetCredentials<FacebookCredentials>().accessToken);


        otherUser = new TwitterUser("-userId-", "-password-", "-username-", "-name-", new TwitterCredentials("-twId-", "-twitterHandle-", "-accessToken-", "-accessTokenSecret-"));
        // The other user now brings a credential type this FacebookUser lacks, and merging adds
        // TwitterCredentials to it, readable through GetCredentials.
        _this.MergeIn(otherUser);
        Assert.Equal("-accessToken-", _this.GetCredentials<TwitterCredentials>().accessToken);
    }
}
