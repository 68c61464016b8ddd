/*
 * Checks that BoardId ids built for a division, a nation or a region parse back with exactly that
 * one kind reported. Each test takes the same pipe-separated base id, builds a scoped id string
 * from it, wraps that in a new BoardId and asserts IsDivision, IsNation and IsRegion.
 */
using Drasania.Net;
using SharpUnit;

public class BoardId_Test : TestCase
{
    public override void SetUp ()
    {
    }

    public override void TearDown ()
    {
    }

    [UnitTest]
    public void TestDivisionId ()
    {
        var boardId = new BoardId("levelgamemadskillsmotocross2-debug|nameTrack1|usedBy13271bdc-4f12-483c-bcbc-9c05f8ec8aa5");
        // The 5 is passed to GetDivisionId, and only the division flag is expected afterward.
        var divisionBoardId = new BoardId(boardId.GetDivisionId(5));
        Assert.True(divisionBoardId.IsDivision());
        Assert.True(!divisionBoardId.IsNation());
        Assert.True(!divisionBoardId.IsRegion());
    }

    [UnitTest]
    public void TestNationalId ()
    {
        var nation = Nation.GetNation("SE");
        var boardId = new BoardId("levelgamemadskillsmotocross2-debug|nameTrack1|usedBy13271bdc-4f12-483c-bcbc-9c05f8ec8aa5");
        var nationalBoardId = new BoardId(boardId.GetNationalId(nation));
        Assert.True(!nationalBoardId.IsDivision());
        Assert.True(nationalBoardId.IsNation());
        Assert.True(!nationalBoardId.IsRegion());
    }

    [UnitTest]
    public void TestRegionalId ()
    {
        var nation = Nation.GetNation("SE");
        // The region is looked up on the nation, and both are passed to GetRegionalId.
        var region = nation.GetRegion("vsterbottencounty");
        var boardId = new BoardId("levelgamemadskillsmotocross2-debug|nameTrack1|usedBy13271bdc-4f12-483c-bcbc-9c05f8ec8aa5");
        var regionalBoardId = new BoardId(boardId.GetRegionalId(nation, region));
        Assert.True(!regionalBoardId.IsDivision());
        Assert.True(!regionalBoardId.IsNation());
        Assert.True(regionalBoardId.IsRegion());
    }
}
