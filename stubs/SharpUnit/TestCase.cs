// Stand-in for SharpUnit (the open-source Unity test framework): the base class of a test case.
namespace SharpUnit
{
    public class TestCase
    {
        public virtual void SetUp() {}

        public virtual void TearDown() {}
    }
}
