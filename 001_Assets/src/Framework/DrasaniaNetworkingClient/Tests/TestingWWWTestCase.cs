using Drasania.Net;
using SharpUnit;

// A test of TurboNet requests: they go to TestingWWW objects that the test answers, not to the network.
public abstract class TestingWWWTestCase : TestCase
{
    public override void SetUp()
    {
        HTTPRequestHandler.SetWWWType(typeof(TestingWWW));
    }

    public override void TearDown()
    {
        HTTPRequestHandler.SetWWWType(typeof(RealWWW));
    }
}
