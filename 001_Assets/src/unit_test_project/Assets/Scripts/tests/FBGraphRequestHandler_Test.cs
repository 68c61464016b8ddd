using System;
using System.Collections.Generic;
using Drasania.Net;
using SharpUnit;



public class FBGraphRequestHandler_Test : TestCase
{


    /// <summary>
    /// Canned friends page with seven entries and a paging link. TestGetFriends expects exactly 7
    /// entries and checks the first entry's name.
    /// </summary>
    private static string fbFriendsResponse = @"{
   ""data"": [
      {
         ""id"": ""1000001"",
         ""name"": ""Mira Holt""
      },
      {
         ""id"": ""1000002"",
         ""name"": ""Dana Rowe""
      },
      {
         ""id"": ""1000003"",
         ""name"": ""Finn Carter""
      },
      {
         ""id"": ""1000004"",
         ""name"": ""Ivy Lund""
      },
      {
         ""id"": ""1000005"",
         ""name"": ""Nora Quist""
      },
      {
         ""id"": ""1000006"",
         ""name"": ""Theo Marsh""
      },
      {
         ""id"": ""1000007"",
         ""name"": ""Sam Ortega""
      }
   ],
   ""paging"": {
      ""next"": ""https://graph.facebook.com/1000000/friends?fields=id,name,installed&limit=5000&offset=5000&__after_id=1000099""
   }
}";

    



    FBGraphRequestHandler _this;
    TestingWWW testwww;
    /// <summary>
    /// Any string works here; the handler only needs a token to be constructed.
    /// </summary>
    private string accessToken = "---doesnt matter---";


    public FBGraphRequestHandler_Test() {}




    public override void SetUp()
    {
        // SetWWWType is static and affects every handler, so TearDown must restore RealWWW or
        // later tests inherit the fake.
        HTTPRequestHandler.SetWWWType(typeof(TestingWWW));
        _this = new FBGraphRequestHandler(accessToken);
    }




    public override void TearDown()
    {
        _this = null;
        HTTPRequestHandler.SetWWWType(typeof(RealWWW));
    }




    [UnitTest]
    public void TestGetFriends()
    {
        bool reqSuccess = false;

        // test client call
        _this.SendRequest (
            "me/friends", 
            delegate (IDictionary<string, object> responseData, 
                      bool success, 
                      bool validAccessToken) {
                reqSuccess = success;
                // These asserts run only if Poll delivers the response. The final reqSuccess check
                // proves they ran.
                Assert.True(validAccessToken);
                Assert.Equal("Mira Holt", 
                    ((responseData["data"] as List<object>)[0] as Dictionary<string, object>)["name"] as string);
                Assert.Equal(7, (responseData["data"] as List<object>).Count);
            });
        // The fake is not done yet, so this Poll must not fire the callback.
        _this.Poll();

        // test that the callback isn't called before the response is done
        Assert.False(reqSuccess);

        // test modifying reponse of request
        testwww = HTTPRequestHandler.latestWww as TestingWWW;
        testwww.text = fbFriendsResponse;
        testwww.isDone = true;
        _this.Poll();
    
        // test that the callback function is called (as above)
        Assert.True(reqSuccess);
    }


    [UnitTest]
    public void TestInvalidAccessToken()
    {
        bool reqPerformed = false;

        // test client call
        _this.SendRequest (
            "me/friends", 
            delegate (IDictionary<string, object> responseData, 
                      bool success, 
                      bool validAccessToken) {
                reqPerformed = true;
                Assert.False(validAccessToken);
            });
        _this.Poll();

        // test that the callback isn't called before the response is done
        Assert.False(reqPerformed);

        // test modifying reponse of request
        testwww = HTTPRequestHandler.latestWww as TestingWWW;
        // A 400 status plus an error string is the case the callback must report as an invalid
        // access token.
        testwww.responseHeaders["STATUS"] = "400 Bad request";
        testwww.error = "error";
        testwww.isDone = true;
        _this.Poll();
    
        // test that the callback function is called (as above)
        Assert.True(reqPerformed);
    }
    
    
    
    
    [UnitTest]
    public void TestBadResponse()
    {
        bool reqPerformed = false;

        // test client call
        _this.SendRequest (
            "me/friends", 
            delegate (IDictionary<string, object> responseData, 
                      bool success, 
                      bool validAccessToken) {
                reqPerformed = true;
                Assert.False(success);
            });
        _this.Poll();

        // test that the callback isn't called before the response is done
        Assert.False(reqPerformed);

        // test modifying reponse of request
        testwww = HTTPRequestHandler.latestWww as TestingWWW;
        // Prefixing "{[" makes the body unparseable, so success must be false even though the
        // request itself finished without error.
        testwww.text = "{[" + fbFriendsResponse; // an error
        testwww.isDone = true;
        _this.Poll();
    
        // test that the callback function is called (as above)
        Assert.True(reqPerformed);
    }
}
