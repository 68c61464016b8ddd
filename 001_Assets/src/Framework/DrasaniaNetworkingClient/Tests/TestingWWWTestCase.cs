using System;
using System.Collections.Generic;
using Drasania.Net;
using SharpUnit;

// A test of TurboNet requests: they go to TestingWWW objects that the test answers, not to the network.
public abstract class TestingWWWTestCase : TestCase
{
    public override void SetUp()
    {
        // Switched back in TearDown, so test cases that do not derive from this class keep the
        // real network.
        HTTPRequestHandler.SetWWWType(typeof(TestingWWW));
    }

    public override void TearDown()
    {
        HTTPRequestHandler.SetWWWType(typeof(RealWWW));
    }

    // Checks that the latest request went to servlet with the expected fields, answers it with json and polls.
    protected static void Answer(Action poll, string servlet, Dictionary<string, object> expected, string json)
    {
        var www = (TestingWWW)HTTPRequestHandler.latestWww;
        TestUtils.ValidateTurboNetRequest(www, servlet, HTTPRequestHandler.latestParameters, expected);
        www.text = json;
        // isDone is set last, so the poll finds the full reply text in place.
        www.isDone = true;
        poll();
    }
}
