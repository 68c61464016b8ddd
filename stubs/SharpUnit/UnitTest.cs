// Stand-in for SharpUnit: marks a public method of a TestCase as a test.
using System;

namespace SharpUnit
{
    [AttributeUsage(AttributeTargets.Method)]
    public class UnitTest : Attribute
    {
    }
}
