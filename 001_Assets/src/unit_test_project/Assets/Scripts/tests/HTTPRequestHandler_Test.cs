using Drasania.Net;
using SharpUnit;




public class HTTPRequestHandler_Test : TestCase
{
    HTTPRequestHandler _this;
    TestingWWW testwww;


    public HTTPRequestHandler_Test() {}




    public override void SetUp()
    {
        HTTPRequestHandler.SetWWWType(typeof(TestingWWW));
        _this = new HTTPRequestHandler();
    }




    public override void TearDown()
    {
        _this = null;
        HTTPRequestHandler.SetWWWType(typeof(RealWWW));
    }




    [UnitTest]
    public void TestRealWWW()
    {
        // since "real" sockets are used for the requests - just test that
        // it doesn't raise any exceptions
        HTTPRequestHandler.SetWWWType(typeof(RealWWW));
        // No Poll follows, so the callback never runs. This only checks that sending through
        // RealWWW does not throw.
        _this.SendRequest (
            HTTPRequestHandler.Method.GET,
            "http://whatdfgdfgdfgever.com/?sdfsdf=trtr", 
            null,
            delegate (IWWW www, bool success) {}, 
            false);
    }


    [UnitTest]
    public void TestGet()
    {
        bool reqSuccess = false;
        string reqText = null;

        // test client call
        _this.SendRequest (
            HTTPRequestHandler.Method.GET,
            "http://whatever.com/?sdfsdf=trtr", 
            null,
            delegate (IWWW www, bool success) {
                reqText = www.text;
                reqSuccess = success;
            }, 
            false);
        _this.Poll();

        // test that the callback isn't called before the response is done
        Assert.Null(reqText);

        // test modifying reponse of request
        testwww = HTTPRequestHandler.latestWww as TestingWWW;
        testwww.text = "-testing-";
        testwww.isDone = true;
        _this.Poll();
    
        // test that the callback function is called (as above)
        Assert.True(reqSuccess);
        Assert.Equal("-testing-", reqText);
    }
    
    

    [UnitTest]
    public void TestSimultaneous()
    {
        // A second handler shows that requests on separate handlers finish independently. Requests
        // #1 and #3 show that one handler tracks two requests at once.
        HTTPRequestHandler _that = new HTTPRequestHandler();

        bool req1Performed = false;
        bool req2Performed = false;
        bool req3Performed = false;

        // client call #1
        _this.SendRequest (
            HTTPRequestHandler.Method.GET,
            "http://whatever1.com/?sdfsdf=trtr", 
            null,
            delegate (IWWW www, bool success) {
                req1Performed = success;
                Assert.Equal("-text1-", www.text);
            }, 
            false);
        // Each fake is captured right after its own SendRequest, because the next request
        // overwrites latestWww.
        TestingWWW testwww1 = HTTPRequestHandler.latestWww as TestingWWW;

        // client call #2
        _that.SendRequest (
            HTTPRequestHandler.Method.GET,
            "http://whatever2.com/?sdfsdf=trtr", 
            null,
            delegate (IWWW www, bool success) {
                req2Performed = success;
                Assert.Equal("-text2-", www.text);
            }, 
            false);
        TestingWWW testwww2 = HTTPRequestHandler.latestWww as TestingWWW;

        // client call #3
        _this.SendRequest (
            HTTPRequestHandler.Method.GET,
            "http://whatever3.com/?sdfsdf=trtr", 
            null,
            delegate (IWWW www, bool success) {
                req3Performed = success;
                Assert.Equal("-text3-", www.text);
            }, 
            false);
        TestingWWW testwww3 = HTTPRequestHandler.latestWww as TestingWWW;



        // Both handlers are polled every round, so each callback must fire only once its own fake
        // is done, whichever handler is polled.
        _this.Poll();
        _that.Poll();

        // test that no callback is called before its response is done
        Assert.False(req1Performed);
        Assert.False(req2Performed);
        Assert.False(req3Performed);


        // test modifying reponse of request #1
        testwww1.text = "-text1-";
        testwww1.isDone = true;
        _this.Poll();
        _that.Poll();
    
        // test that the callback function is called (as above)
        Assert.True(req1Performed);
        Assert.False(req2Performed);
        Assert.False(req3Performed);
        



        // test modifying reponse of request #2
        testwww2.text = "-text2-";
        testwww2.isDone = true;
        _this.Poll();
        _that.Poll();
    
        // test that the callback function is called (as above)
        Assert.True(req1Performed);
        Assert.True(req2Performed);
        Assert.False(req3Performed);
        


        // test modifying reponse of request #3
        testwww3.text = "-text3-";
        testwww3.isDone = true;
        _this.Poll();
        _that.Poll();
    
        // test that the callback function is called (as above)
        Assert.True(req1Performed);
        Assert.True(req2Performed);
        Assert.True(req3Performed);
    }
    
    
    

    [UnitTest]
    public void TestGetError()
    {
        bool reqSuccess = false;
        string reqText = null;

        // test client call
        _this.SendRequest (
            HTTPRequestHandler.Method.GET,
            "http://whatever.com/?sdfsdf=trtr", 
            null,
            delegate (IWWW www, bool success) {
                reqText = www.text;
                reqSuccess = success;
            }, 
            false);
        _this.Poll();

        // test that the callback isn't called before the response is done
        Assert.Null(reqText);

        // test modifying reponse of request
        testwww = HTTPRequestHandler.latestWww as TestingWWW;
        // Text is present, so the failure must come from the error and the 400 status, not from an
        // empty body.
        testwww.text = "-testing-";
        testwww.error = "an error";
        testwww.responseHeaders["STATUS"] = "400 Bad request";
        testwww.isDone = true;
        _this.Poll();
    
        // test that the callback function is called (as above)
        Assert.False(reqSuccess);
    }
}
