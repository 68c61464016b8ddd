/*
 * Tests the friend leaderboard call of the plain Client, which has no user or friend manager,
 * using a fake WWW cycle. SetUp makes HTTPRequestHandler build TestingWWW objects. Each test
 * passes an explicit Facebook id list and polls once to show that the callback waits for a reply.
 * It then plants a reply on HTTPRequestHandler.latestWww and polls again. One reply parses into a
 * four-entry leaderboard, and the other is made unparsable and must give INVALID_RESPONSE.
 */
using System;
using Drasania.Net;
using System.Collections.Generic;
using P31RestKit;
using SharpUnit;
using BinaryWriterNoAlloc;
using System.Xml.Serialization;

public class Client_Test : TestCase
{
    private Client client;
    private TestingWWW www;
    
    string friendLeaderboardResponse = @"{ ""highscores"": [{ ""facebookId"":""-fbId1-""  , ""userId"":""-userId1-"", ""score"":5678 }{ ""facebookId"":""-fbId2-"" , ""userId"":""-userId2-"", ""score"":1234 }{ ""facebookId"":""-fbId3-""  , ""userId"":""-userId3-"", ""score"":8000 }{ ""facebookId"":""-fbId4-"" , ""userId"":""-userId4-"", ""score"":8000 }] , ""result"": ""SUCCESS"" }";
    
    public override void SetUp ()
    {
        HTTPRequestHandler.SetWWWType(typeof(TestingWWW));
        // No user is given, so the friend ids come from the list passed to each call.
        this.client = new Client("-game-","-version-","-platform-","-protocolVersion-");
    }
    
    public override void TearDown ()
    {
        this.client = null;
        HTTPRequestHandler.SetWWWType(typeof(RealWWW));
    }

    
    [UnitTest]
    public void TestGetFriendLeaderboard() 
    {
        var reqPerformed = false;
        // The three nulls fill optional arguments, and the failure callback asserts false because
        // this reply is valid.
        client.GetFriendLeaderboard("-boardId-",new List<string>{"-fbId1-","fbId2-"},null,null,null,(Leaderboard highscoreDict) => {
            reqPerformed = true;
            var highscores = highscoreDict.GetSortedList();
            Assert.Equal(4, highscores.Count);
            Assert.Equal(5678,highscores[1].score);
            // The entry at index 1 carries the userId of the reply entry scored 5678.
            Assert.Equal("-userId1-",highscores[1].userId);
            Assert.Null(highscores[0].twitterId);
            Assert.Null(highscores[0].secondaryScore);
        },(status,errorMessage) => {
            Assert.True(false);
        });
        // No reply is set yet, so this Poll must not run either callback.
        client.Poll();
        Assert.False(reqPerformed);
        www = (TestingWWW)HTTPRequestHandler.latestWww;
        www.text = friendLeaderboardResponse;
        www.isDone = true;
        client.Poll();
        
        Assert.True(reqPerformed);
    }
    [UnitTest]
    public void TestFailedGetFriendLeaderboard() 
    {
         
        var reqPerformed = false;
        client.GetFriendLeaderboard("-boardId-",new List<string>{"-fbId1-","fbId2-"}, null, null, null,(Leaderboard highscores) => {
            reqPerformed = true;
            Assert.True(false);
        },(status, errorMessage) => {
            reqPerformed = true;
            Assert.True(ResponseStatus.INVALID_RESPONSE == status, "Expected INVALID_RESPONSE, got "+status);
        });
        client.Poll();
        Assert.False(reqPerformed);
        www = (TestingWWW)HTTPRequestHandler.latestWww;
        // The junk prefix breaks the JSON, which must route to the failure callback.
        www.text = "{fuckup"+"data"+friendLeaderboardResponse;
        www.isDone = true;
        client.Poll();

        Assert.True(reqPerformed);
    }
    
}
