/*
 * Unit tests for AuthenticatedClient that run its request and reply cycle with no network. SetUp
 * makes HTTPRequestHandler build TestingWWW objects, so each test can start a call and read the
 * outgoing parameters from HTTPRequestHandler.latestParameters. The test then plants a JSON reply
 * on latestWww by setting text and isDone, and calls client.Poll so the client reads it and fires
 * a callback. Local reqPerformed flags record whether any callback ran, and Assert.True(false)
 * inside a callback marks a path that must not be taken. The highscore tests walk two rounds: a
 * score request whose reply may carry an upload URL, then a second request with uploaded set.
 */
using System;
using Drasania.Net;
using System.Collections.Generic;
using P31RestKit;
using SharpUnit;
using BinaryWriterNoAlloc;
using System.Xml.Serialization;

public class AuthenticatedClient_Test : TestCase
{
    /// <summary>
    /// Rebuilt in every SetUp, so no test sees requests left pending by another.
    /// </summary>
    private AuthenticatedClient client;
    /// <summary>
    /// Holds the fake request of the current step, and is read again from latestWww after each call
    /// that starts a new request.
    /// </summary>
    private TestingWWW www;

    private FacebookUser user;
    private FacebookFriendManager facebookFriendManager;
    /// <summary>
    /// Canned replies keyed on the result field, where SUCCESS or FAILED decides which callback
    /// runs.
    /// </summary>
    private string failedResponse = @"{ ""result"" : ""FAILED"" , ""errorMessage"" : ""error""  }";
    private string successResponse = @"{ ""result"" : ""SUCCESS"" , ""errorMessage"" : """"  }";
    /// <summary>
    /// The uploadUrl makes SetHighscore go on to a second request instead of finishing.
    /// </summary>
    private string uploadUrlResponse = @"{ ""uploadUrl"" : ""-url-"", ""invalid"" : false, ""result"" : ""SUCCESS"" , ""errorMessage"" : """" }";
    /// <summary>
    /// With invalid true, SetHighscore takes its third callback rather than success or failure.
    /// </summary>
    private string invalidHighscoreResponse = @"{ ""invalid"" : true, ""result"" : ""SUCCESS"" , ""errorMessage"" : """" }";
    /// <summary>
    /// Four entries with two tied at 8000, so the tests can check the order GetSortedList gives.
    /// </summary>
    private string friendLeaderboardResponse = @"{ ""highscores"": [{ ""facebookId"":""-fbId1-""  , ""userId"":""-userId1-"", ""score"":5678 }{ ""facebookId"":""-fbId2-"" , ""userId"":""-userId2-"", ""score"":1234 }{ ""facebookId"":""-fbId3-""  , ""userId"":""-userId3-"", ""score"":8000 }{ ""facebookId"":""-fbId4-"" , ""userId"":""-userId4-"", ""score"":8000 }] , ""result"": ""SUCCESS"" }";
    
    public override void SetUp ()
    {
        // Must run before any client call, or requests would be built on the real WWW type.
        HTTPRequestHandler.SetWWWType(typeof(TestingWWW));
        this.user = new FacebookUser("-userId-","-password-", "-username-","-name-",new FacebookCredentials("-fbId-","-accessToken-","-name-"));
        this.facebookFriendManager = new FacebookFriendManager(user, null);
        this.client = new AuthenticatedClient("-game-","-version-","-platform-","-protocolVersion-", user);
        // The friend leaderboard calls below that take no id list run against this manager's
        // state.
        this.client.facebookFriendManager = facebookFriendManager;
    }
    
    public override void TearDown ()
    {
        this.client = null;
        facebookFriendManager = null;
        user = null;
        // Restores the real WWW type so code run after these tests makes real requests.
        HTTPRequestHandler.SetWWWType(typeof(RealWWW));
    }
    [UnitTest]
    public void TestSetUserData ()
    {
        // Only the outgoing request is checked here: no reply is planted and both callbacks are
        // empty.
        client.SetUserData(new Dictionary<string,string>{{"key1","value1"},{"key2","value2"},{"key3","value3"},{"key4","value4"}}, new Dictionary<string,bool>{{"key1",true},{"key2",true},{"key3",true},{"key4",true}}, () => {}, (status, errorMessage) => {} ); 
        
        www = (TestingWWW)HTTPRequestHandler.latestWww;
        var parameters = HTTPRequestHandler.latestParameters;
        // The four pairs are expected under a single "data" entry.
        TestUtils.ValidateTurboNetRequest(parameters, new Dictionary<string,object>{{"data",new Dictionary<string,object>{{"key1","value1"},{"key2","value2"},{"key3","value3"},{"key4","value4"}}}}); 
    }
    
    
    [UnitTest]
    public void TestGetUserData ()
    {
        var reqPerformed = false;
        client.GetUserData(new List<string>{"key1","key2","key3"}, (Dictionary<string,string> data) => {
                reqPerformed = true;
                    Assert.True(data.ContainsKey("key3"),"missing key 'key3' in userdata response"); 
                    Assert.True(data["key3"].Equals("value3"));
        
            } , (status, errorMessage) => { 
        } ); 
        
        www = (TestingWWW)HTTPRequestHandler.latestWww;
        var parameters = HTTPRequestHandler.latestParameters;
        TestUtils.ValidateTurboNetRequest(parameters, new Dictionary<string,object>{{"keys",new List<object>{"key1","key2","key3"}}}); 
        // The reply's "data" object becomes the dictionary passed to the success callback, which
        // checks key3.
        www.text = "{\"result\":\"SUCCESS\",\"errorMessage\":\"\",\"data\":{\"key2\":\"value2\",\"key1\":\"value1\",\"key3\":\"value3\"}}";
        www.isDone = true;
        // Poll is what delivers the finished reply, so reqPerformed stays false until this call.
        client.Poll();

        Assert.True(reqPerformed);

    }

    [UnitTest]
    public void TestGetFriendLeaderboard() 
    {
        // Brings the friend manager to its finished-update state before the leaderboard request.
        FacebookFriendManager_Test.CompleteUpdate(facebookFriendManager);
        
        var reqPerformed = false;
        client.GetFriendLeaderboard("-boardId-",(Leaderboard highscoreDict) => {
            reqPerformed = true;
            var highscores = highscoreDict.GetSortedList();
            Assert.Equal(4, highscores.Count);
            // For the scores 5678, 1234, 8000 and 8000, index 1 holding 5678 matches an ascending
            // sort (1234, 5678, 8000, 8000).
            Assert.Equal(5678,highscores[1].score);
            // Fields missing from the reply entries are expected to come back null.
            Assert.Null(highscores[0].twitterId);
            Assert.Null(highscores[0].secondaryScore);
        },(status, errorMessage) => {
            Assert.True(false);
        });
        // With isDone still false, a Poll leaves the request pending and runs no callback.
        client.Poll();
        Assert.False(reqPerformed);
        www = (TestingWWW)HTTPRequestHandler.latestWww;
        www.text = friendLeaderboardResponse;
        www.isDone = true;
        client.Poll();
        
        Assert.True(reqPerformed);
    }
    
    [UnitTest]
    public void TestEmptyFriendList()
    {
        // Captured before the call so the assertion below can tell that a new request was made.
        www = (TestingWWW) HTTPRequestHandler.latestWww;
        client.GetFriendLeaderboard("-boardId-",(Leaderboard leaderboard) => {
            Assert.True(false);
        },(status, errorMessage) => {
            Assert.True(false);
        });
        client.Poll();
        // A new TestingWWW shows that the request went out even though the friend manager never
        // finished an update.
        Assert.True(www != (TestingWWW) HTTPRequestHandler.latestWww);
        
        www = (TestingWWW)HTTPRequestHandler.latestWww;
        var parameters = HTTPRequestHandler.latestParameters;
        // With no friend list loaded, facebookIds is expected to hold only the user's own id.
        TestUtils.ValidateTurboNetRequest(parameters, new Dictionary<string,object>{{"boardId","-boardId-"},{"facebookIds",new List<object>{user.GetCredentials<FacebookCredentials>().facebookId}}}); 
    }
    
    [UnitTest]
    public void TestFailedGetFriendLeaderboard() 
    {
        FacebookFriendManager_Test.CompleteUpdate(facebookFriendManager);

        var reqPerformed = false;
        client.GetFriendLeaderboard("-boardId-",new List<string>{"-fbId1-","fbId2-"},null,null,null,(Leaderboard highscores) => {
            reqPerformed = true;
            Assert.True(false);
        },(status, errorMessage) => {
            reqPerformed = true;
            Assert.True(ResponseStatus.INVALID_RESPONSE == status, "Expected INVALID_RESPONSE, got "+status);
        });
        client.Poll();
        Assert.False(reqPerformed);
        www = (TestingWWW)HTTPRequestHandler.latestWww;
        // The junk prefix makes the reply unparsable, so the failure callback must get
        // INVALID_RESPONSE.
        www.text = "{fuckup"+"data"+friendLeaderboardResponse;
        www.isDone = true;
        client.Poll();

        Assert.True(reqPerformed);
    }
    // setHighscore
	[UnitTest]
    public void TestSetHighscore ()
    {
        var reqPerformed = false;
        // Sends a 10000-byte array and a fresh UUID, and each callback sets reqPerformed so that
        // any early completion shows up.
        client.SetHighscore(new []{"-boardId-"},new []{"-boardName-"},1234,null,new []{"-id1-","-id2-"},new string[]{"-id3-"},null,new byte[10000], UUID.Generate(), () => {
            reqPerformed = true;
            
        } ,(status, errorMessage) => { 
            reqPerformed = true;
            Assert.True(false);
            
        }); 
        // Two Polls with no reply planted must leave every callback unrun.
        client.Poll();
        client.Poll();
        Assert.False(reqPerformed);
        www = (TestingWWW) HTTPRequestHandler.latestWww;
        
        // The first request carries uploaded false and a null secondaryScore.
        TestUtils.ValidateTurboNetRequest(HTTPRequestHandler.latestParameters,new Dictionary<string, object>{{"boardId",new object[]{"-boardId-"}},{"boardName",new object[]{"-boardName-"}},{"score",1234},{"secondaryScore",null},{"uploaded",false}});

        // The upload URL reply makes the client start a second request instead of reporting
        // success.
        www.text = uploadUrlResponse;
        www.isDone = true;
        client.Poll();
        
        client.Poll();
        // Still no callback, and latestWww now points at the second request.
        Assert.False(reqPerformed);
        www = (TestingWWW) HTTPRequestHandler.latestWww;
        
        // The second request repeats the board and score data with uploaded set to true.
        TestUtils.ValidateTurboNetRequest(HTTPRequestHandler.latestParameters,new Dictionary<string, object>{{"boardId",new object[]{"-boardId-"}},{"boardName",new object[]{"-boardName-"}},{"score",1234},
        {"uploaded",true}},true);

        // Only the SUCCESS reply to the second request completes the call and runs the success
        // callback.
        www.text = successResponse;
        www.isDone = true;
        client.Poll();
        Assert.True(reqPerformed);
        
        
    }
    [UnitTest]
    public void TestSetInvalidatedHighscore()
    {
        var reqPerformed = false;
        client.SetHighscore(new []{"-boardId-"},new []{"-boardName-"},1234,null,new []{"-id1-","-id2-"},new string[]{"-id3-"},null,new byte[10000], UUID.Generate(), () => {
            reqPerformed = true;
            Assert.True(false);

        } ,(status, errorMessage) => { 
            reqPerformed = true;
            Assert.True(false);

        },() => {
            reqPerformed = true;

        }); 

        client.Poll();
        client.Poll();

        Assert.False(reqPerformed);
        www = (TestingWWW) HTTPRequestHandler.latestWww;
        // Since invalid is true, only the third callback may run, and the other two assert false.
        www.text = invalidHighscoreResponse;
        www.isDone = true;
        client.Poll();
        
        client.Poll();
        
        Assert.True(reqPerformed);

    }
    [UnitTest]
    public void TestSetHighscoreFail ()
    {
        var reqPerformed = false;
        client.SetHighscore(new []{"-boardId-"},new []{"-boardName-"},1234,null,new []{"-id1-","-id2-"},new string[]{"-id3-"},null,new byte[10000], UUID.Generate() , () => {
            reqPerformed = true;
            Assert.True(false);
            
        } ,(status, errorMessage) => { 
            reqPerformed = true;
            
        }, () => {
            reqPerformed = true;
            Assert.True(false);
        }); 
        
        client.Poll();
        client.Poll();
        Assert.False(reqPerformed);
        www = (TestingWWW) HTTPRequestHandler.latestWww;
        // A FAILED reply to the first request ends the call in the failure callback with no upload
        // step.
        www.text = failedResponse;
        www.isDone = true;
        client.Poll();
        
        client.Poll();
        Assert.True(reqPerformed);
    }
    [UnitTest]
    public void TestUploadBlobFail()
    {
        var reqPerformed = false;
        client.SetHighscore(new []{"-boardId-"},new []{"-boardName-"},1234,null,new []{"-id1-","-id2-"},new string[]{"-id3-"},null,new byte[10000], UUID.Generate(), () => {
            reqPerformed = true;
            Assert.True(false);

        } ,(status, errorMessage) => { 
            reqPerformed = true;
            
        },() => {
            reqPerformed = true;
            Assert.True(false);
        }); 
        
        client.Poll();
        client.Poll();
        
        Assert.False(reqPerformed);
        
        
        www = (TestingWWW) HTTPRequestHandler.latestWww;
        www.text = uploadUrlResponse;
        www.isDone = true;
        client.Poll();
        
        client.Poll();
        www = (TestingWWW) HTTPRequestHandler.latestWww;
        // Even after an upload URL was given, a FAILED second reply must reach the failure
        // callback.
        www.text = failedResponse;
        www.isDone = true;
        client.Poll();
        
        client.Poll();
        Assert.True(reqPerformed);

    }

    
}
