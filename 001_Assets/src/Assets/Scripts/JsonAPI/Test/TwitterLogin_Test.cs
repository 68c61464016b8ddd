/*
 * Drives TwitterLogin against a fake HTTP layer and checks which callback it fires for a good
 * reply, an error reply and a malformed reply. SetUp switches HTTPRequestHandler to TestingWWW
 * before each test, and TearDown switches it back to RealWWW so later code gets real requests
 * again. Each test builds a login and takes the request from latestWww. It polls once while that
 * request is unfinished, to show no callback fires early. It then fills in the reply text, marks
 * the request done and polls again.
 */
using SharpUnit;
using Drasania.Net;

public class TwitterLogin_Test : TestCase
{
    private TwitterLogin _this;

    public override void SetUp()
    {
        // This must happen before a TwitterLogin is constructed, since each test reads the request
        // back from latestWww straight after construction.
        HTTPRequestHandler.SetWWWType(typeof(TestingWWW));
    }

    public override void TearDown()
    {
        _this = null;
        HTTPRequestHandler.SetWWWType(typeof(RealWWW));
    }

    [UnitTest]
    public void TestSuccessfulLogin()
    {
        // Both callbacks set this flag, so a true value only shows that some callback ran; the
        // callback for the wrong outcome fails the test on its own with Assert.True(false).
        bool reqPerformed = false;
        _this = new TwitterLogin(
            "-game-",
            "-version-",
            "-platform-",
            new TwitterCredentials("-twitterId-", "-twitterHandle-", "-accessToken-", "-accessTokenSecret-"),
            delegate(TwitterUser user)
        {
            reqPerformed = true;
            Assert.Equal("-userId-", user.userId);
            Assert.Equal("-password-", user.password);
            Assert.Equal("-name-", user.name);
            // The reply text carries no accessToken or accessTokenSecret, so the checks on those
            // two show that the user keeps the credentials given to the constructor.
            Assert.Equal("-twitterId-", user.GetCredentials<TwitterCredentials>().twitterId);
            Assert.Equal("-twitterHandle-", user.GetCredentials<TwitterCredentials>().twitterHandle);
            Assert.Equal("-accessToken-", user.GetCredentials<TwitterCredentials>().accessToken);
            Assert.Equal("-accessTokenSecret-", user.GetCredentials<TwitterCredentials>().accessTokenSecret);
        }, 
            delegate(ResponseStatus status, string errorMessage) { reqPerformed = true; Assert.True(false); });

        var www = (TestingWWW)HTTPRequestHandler.latestWww;
        _this.Poll();
        Assert.False(reqPerformed);
        // Poll only hands this text to a callback once isDone is set, which is why the text is
        // written first and the flag second.
        www.text = "{\"userId\": \"-userId-\", \"password\": \"-password-\", \"name\": \"-name-\", \"twitterHandle\": \"-twitterHandle-\", \"twitterId\": \"-twitterId-\", \"errorMessage\": \"\", \"result\": \"SUCCESS\", }";
        www.isDone = true;
        _this.Poll();
        Assert.True(reqPerformed);
    }
    [UnitTest]
    public void TestFailedLogin()
    {
        bool reqPerformed = false;
        _this = new TwitterLogin(
            "-game-",
            "-version-",
            "-platform-",
            new TwitterCredentials("-twId-", "-twitterHandle-", "-accessToken-", "-accessTokenSecret-"), delegate(TwitterUser user) { reqPerformed = true; Assert.True(false); }, delegate(ResponseStatus status, string errorMessage) 
            {
                reqPerformed = true;
                // The result field of the reply is turned into the ResponseStatus, and
                // errorMessage is passed through unchanged.
                Assert.True(status == ResponseStatus.INVALID_CREDENTIALS, "Expected INVALID_CREDENTIALS, got " + status);
                Assert.Equal("-error-", errorMessage);
            });

        var www = (TestingWWW)HTTPRequestHandler.latestWww;
        _this.Poll();
        Assert.False(reqPerformed);
        www.text = "{\"errorMessage\": \"-error-\", \"result\": \"INVALID_CREDENTIALS\", }";
        www.isDone = true;
        _this.Poll();
        Assert.True(reqPerformed);
    }

    [UnitTest]
    public void TestBadResponse()
    {
        bool reqPerformed = false;
        _this = new TwitterLogin(
            "-game-",
            "-version-",
            "-platform-",
            new TwitterCredentials("-twId-", "-twitterHandle-", "-accessToken-", "-accessTokenSecret-"), delegate(TwitterUser user) { reqPerformed = true; Assert.True(false); }, delegate(ResponseStatus status, string errorMessage)
            {
                reqPerformed = true;
                Assert.True(status == ResponseStatus.INVALID_RESPONSE, "Expected INVALID_RESPONSE, got " + status);
                Assert.NotNull(errorMessage);
            });

        var www = (TestingWWW)HTTPRequestHandler.latestWww;
        _this.Poll();
        Assert.False(reqPerformed);
        // The result says SUCCESS, but userId is a number rather than a string, and the expected
        // outcome is still INVALID_RESPONSE with a non-null error message.
        www.text = "{\"userId\": 1234, \"errorMessage\": \"-error-\", \"result\": \"SUCCESS\", }";
        www.isDone = true;
        _this.Poll();
        Assert.True(reqPerformed);
    }
}
