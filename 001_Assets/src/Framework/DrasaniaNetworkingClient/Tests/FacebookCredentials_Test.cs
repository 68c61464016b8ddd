/*
 * Tests that FacebookCredentials, built from an access token alone, learns its Facebook id and
 * name through FBGraphRequestHandler. FetchFacebookId starts a TestingWWW request, the test plants
 * a reply with id and name, and polling the handler fires the callback.
 */
using Drasania.Net;
using P31RestKit;
using SharpUnit;
using BinaryWriterNoAlloc;
using System.Xml.Serialization;

public class FacebookCredentials_Test : TestCase
{
    
    private FacebookCredentials @this;
    
	public override void SetUp ()
    {
        HTTPRequestHandler.SetWWWType(typeof(TestingWWW));
         @this = new FacebookCredentials("-accessToken-");
    }
    
    public override void TearDown ()
    {
        @this = null;
        HTTPRequestHandler.SetWWWType(typeof(RealWWW));
    }
    
    [UnitTest]
    public void TestFetchFacebookId ()
    {
        var reqPerformed = false;
		
        // The handler owns the request, so it is the handler that gets polled below, not a client.
        var handler = new FBGraphRequestHandler(@this.accessToken);
        @this.FetchFacebookId(handler, (success,credentials,errorMessage,validAccessToken) => { 
            // this should be deterministic, since everything is local :)
            reqPerformed = true;
            Assert.True(success);
            Assert.Equal("-fbId-",credentials.facebookId);
            Assert.Equal("-name-",credentials.name);
        } );
        
        var www = (TestingWWW) HTTPRequestHandler.latestWww;
        // Gives the id and name that the callback checks against credentials.facebookId and
        // credentials.name.
        www.text = @"{""id"": ""-fbId-"", ""name"": ""-name-""}";
        www.isDone = true;
        handler.Poll();
        // Passes only if the callback ran during handler.Poll.
        Assert.True(reqPerformed);


    }
    
    
}
