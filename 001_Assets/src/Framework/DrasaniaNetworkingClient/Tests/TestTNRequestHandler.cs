/*
 * Tests for TNRequestHandler that swap HTTPRequestHandler's web-request type for TestingWWW so no
 * network traffic happens. Each test sends a request and then reads back the last request object
 * and its parameters that HTTPRequestHandler recorded, to check how the request body was built. It
 * completes the fake request by setting its text and isDone, then calls Poll again so the response
 * callback runs.
 */
using System;
using System.Collections.Generic;
using SharpUnit;
using Drasania.Net;
using Object = UnityEngine.Object;

public class TNRequestHandler_Test : SharpUnit.TestCase
{
	private TNRequestHandler @this;
	
	private TestingWWW www;
	
	/// <summary>
	/// Canned response body with "result": "SUCCESS". Both tests' callbacks assert that the status
	/// they receive is SUCCESS.
	/// </summary>
	private string friendLeaderboardResponse = "{ \"highscores\": [{ \"facebookId\":\"-fbId1-\"  , \"userId\":\"-userId1-\", \"score\":1234 }{ \"facebookId\":\"-fbId2-\" , \"userId\":\"-userId2-\", \"score\":5678 }] , \"result\": \"SUCCESS\" }";

	public override void SetUp ()
	{
		// The fake type must be set before the handler is built and before any request is sent.
		// TearDown switches back to RealWWW so later code uses real requests again.
		HTTPRequestHandler.SetWWWType(typeof(TestingWWW));
		@this = new TNRequestHandler("-game-",  "-version-", "-platform-", "-version-", "-userId-", "-password-");
	}
	
    public override void TearDown ()
    {
		@this = null;
        HTTPRequestHandler.SetWWWType(typeof(RealWWW)); 
    }
    
    [SharpUnit.UnitTest]
    public void TestSendRequest()
    {
        bool reqPerformed = false;

        Dictionary<string, object> data = new Dictionary<string, object>();
        data["-key1-"] = "-value1-";
        data["-key2-"] = new Dictionary<string, object> {{"-key11-", "-value11-"}, {"-key12-", "-value12-"}};
        data["-key3-"] = "-value3-";

        @this.SendRequest("-servletpath-", data, (IDictionary<string, object> responseData, bool success, ResponseStatus status) => {
             reqPerformed = true;
             Assert.True(ResponseStatus.SUCCESS == status, "Expected SUCCESS, got " + status); 
        });
        
        // Polling while the fake request is not done must not run the callback.
        @this.Poll();
        
        Assert.False(reqPerformed);
        
        www = (TestingWWW)HTTPRequestHandler.latestWww;

        // Request parameters as last handed to HTTPRequestHandler. The payload is a single "json"
        // string holding userId, password and the caller's data.
        IDictionary<string, object> parameters = HTTPRequestHandler.latestParameters;
        
        Assert.True(parameters.ContainsKey("json"));

        Dictionary<string, object> JSON = MiniJSON.Json.Deserialize(parameters["json"] as string) as Dictionary<string, object>;
        
        Assert.True(JSON.ContainsKey("userId"));
        
        Assert.True(JSON.ContainsKey("password"));
        
        Assert.True(JSON.ContainsKey("data"));
        
        Dictionary<string, object> dataJSON = JSON["data"] as Dictionary<string, object>;
        
        Assert.True(dataJSON.ContainsKey("-key1-"));
        
        Assert.True(dataJSON.ContainsKey("-key2-"));
        
        Assert.True(dataJSON.ContainsKey("-key3-"));
        
        // Nested dictionaries in the data must survive serialization as nested JSON objects with
        // their values intact.
        Assert.True((dataJSON["-key2-"] as Dictionary<string, object>).ContainsKey("-key12-"));
        
        Assert.True(object.Equals((dataJSON["-key2-"] as Dictionary<string, object>)["-key12-"], "-value12-"));
        
        Assert.True(object.Equals(dataJSON["-key1-"], "-value1-"));
        
        www.text = friendLeaderboardResponse;
        
        // Marking the fake request done lets the next Poll parse the text and invoke the callback.
        www.isDone = true;
        
        @this.Poll();
         
        Assert.True(reqPerformed);
    }
    
    [SharpUnit.UnitTest]
    public void TestSendRequestWithFile()
    {
        bool reqPerformed = false;
        
        Dictionary<string, object> data = new Dictionary<string, object>();

        data["-key1-"] = "-value1-";
        data["-key2-"] = new Dictionary<string, object> {{"-key11-", "-value11-"}, {"-key12-", "-value12-"}};
        data["-key3-"] = "-value3-";

        @this.SendRequest("-servletpath-", data, (IDictionary<string, object> responseData, bool success, ResponseStatus status) => {
             reqPerformed = true;
             Assert.True(ResponseStatus.SUCCESS == status, "Expected SUCCESS, got " + status); 
        }, "-blobName-", new byte[12000]);
        
        @this.Poll();
        
        Assert.False(reqPerformed);
        
        www = (TestingWWW)HTTPRequestHandler.latestWww;

        IDictionary<string, object> parameters = HTTPRequestHandler.latestParameters;
        
        Assert.True(parameters.ContainsKey("-blobName-"));

        // The blob must be sent as the raw byte array of 12000 bytes, not encoded into the JSON.
        Assert.True(object.Equals(typeof(byte[]), parameters["-blobName-"].GetType()));

        Assert.Equal(12000, (parameters["-blobName-"] as byte[]).Length);
        
        Assert.True(parameters.ContainsKey("json"));

        Dictionary<string, object> JSON = MiniJSON.Json.Deserialize(parameters["json"] as string) as Dictionary<string, object>;
        
        Assert.True(JSON.ContainsKey("userId"));
        
        Assert.True(JSON.ContainsKey("password"));
        
        Assert.True(JSON.ContainsKey("data"));
        
        Dictionary<string, object> dataJSON = JSON["data"] as Dictionary<string, object>;
        
        Assert.True(dataJSON.ContainsKey("-key1-"));
        
        Assert.True(dataJSON.ContainsKey("-key2-"));
        
        Assert.True(dataJSON.ContainsKey("-key3-"));
        
        Assert.True((dataJSON["-key2-"] as Dictionary<string, object>).ContainsKey("-key12-"));
        
        Assert.True(object.Equals((dataJSON["-key2-"] as Dictionary<string, object>)["-key12-"], "-value12-"));
        
        Assert.True(object.Equals(dataJSON["-key1-"], "-value1-"));
        
        www.text = friendLeaderboardResponse;
        
        www.isDone = true;
        
        @this.Poll();
         
        Assert.True(reqPerformed);
    }
}
