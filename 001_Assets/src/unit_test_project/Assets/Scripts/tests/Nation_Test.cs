/*
 * Unit tests for the static Nation registry: it must be loaded and non-empty before any setup,
 * look up a nation by its code, and return null for an unknown nation or region.
 */
using System;
using SharpUnit;
using BinaryWriterNoAlloc;
using P31RestKit.MiniJSON;
using Drasania.Net;


public class Nation_Test : TestCase
{
    



    public Nation_Test() {}



    public override void SetUp()
    {
    }


    public override void TearDown()
    {
    }


    [UnitTest]
    public void TestLoadingNations()
    {
        Assert.True(Nation.nations.Count > 0);
        Nation nation = Nation.GetNation("SE");
        // Lower-casing the name makes the check pass however the stored name is capitalized.
        Assert.True(nation.name.ToLower() == "sweden");
        Assert.True(nation.regions.Count > 0);
    }


    [UnitTest]
    public void TestGettingUnknownNation()
    {
        Assert.True(Nation.GetNation("Foo") == null);
        Assert.True(Nation.GetNation("SE").GetRegion("Bar") == null);
    }

}
