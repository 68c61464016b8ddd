/*
 * Tests for TurboNet.UpdateLocalScoresWithNation, which rewrites the board id and name lists of
 * every score in a LocalScores collection to match a given nation and region. Each test fills a
 * collection with scores sharing one Highscore. The lists are either hand-made with a single entry
 * or built by BoardId.GetBoardIdList and GetBoardNameList for some starting nation and region.
 * Each test then calls the update with a new pair. AssertScores checks every score against that
 * pair: list lengths, the national and regional ids derived from the first entry, their names, and
 * the uploaded flag.
 */
using System;
using System.Collections.Generic;
using Drasania.Net;
using SharpUnit;

public class LocalScoresNation_Test : TestCase
{
    public LocalScoresNation_Test()
    {
    }

    public override void SetUp()
    {
    }

    public override void TearDown()
    {
    }

    [UnitTest]
    public void TestAddNationAndRegion()
    {
        // One Highscore object is shared by all three scores; only the board lists are examined,
        // never the score itself.
        Highscore 		    highscore       = new Highscore("userId", "facebookId", "twitterId","twitterHandle","name","username", 100, null);
        LocalScores         localScores     = new LocalScores();

        // Each hand-made score lists only its global board id and name, so after the nation and
        // the region are added three entries are expected.
        localScores.Add(new LocalScores.Score("a", new List<string>() { "a" }, new List<string>() { "Name A" }, highscore));
        localScores.Add(new LocalScores.Score("b", new List<string>() { "b" }, new List<string>() { "Name B" }, highscore));
        localScores.Add(new LocalScores.Score("c", new List<string>() { "c" }, new List<string>() { "Name C" }, highscore));

        Nation              nation          = Nation.GetNation("SE");
        Region              region          = nation.GetRegion("vsterbottencounty");

        TurboNet.UpdateLocalScoresWithNation(localScores, nation, region);

        AssertScores(localScores, nation, region, 3);
    }

    [UnitTest]
    public void TestAddNation()
    {
        Highscore           highscore   = new Highscore("userId", "facebookId", "twitterId","twitterHandle","name","username", 100, null);
        LocalScores         localScores = new LocalScores();

        localScores.Add(new LocalScores.Score("a", new List<string>() { "a" }, new List<string>() { "Name A" }, highscore));
        localScores.Add(new LocalScores.Score("b", new List<string>() { "b" }, new List<string>() { "Name B" }, highscore));
        localScores.Add(new LocalScores.Score("c", new List<string>() { "c" }, new List<string>() { "Name C" }, highscore));

        Nation              nation      = Nation.GetNation("AF"); // Nation without region leaderboards
        Region              region      = null;

        TurboNet.UpdateLocalScoresWithNation(localScores, nation, region);

        // With no region, only the national entry joins the global one, giving two entries per
        // score.
        AssertScores(localScores, nation, region, 2);
    }

    [UnitTest]
    public void TestAddRegion()
    {
        Highscore           highscore   = new Highscore("userId", "facebookId", "twitterId","twitterHandle","name","username", 100, null);
        LocalScores         localScores = new LocalScores();
        Nation              nation      = Nation.GetNation("SE");
        Region              region      = null;
    
        foreach (BoardId boardId in new BoardId[] { new BoardId("a"), new BoardId("b"), new BoardId("c") })
        {
            // These lists start with Sweden's national boards but no regional one; the same 5 and
            // "Division 5" arguments are used in every built list.
            List<string>    ids         = boardId.GetBoardIdList(nation,region,5);
            List<string>    names       = boardId.GetBoardNameList(boardId.id, nation, region, "Division 5");
            localScores.Add(new LocalScores.Score(boardId.id, ids, names, highscore));
        }

        nation = Nation.GetNation("SE");    // Nation with region leaderboards
        region = nation.GetRegion("vsterbottencounty");

        TurboNet.UpdateLocalScoresWithNation(localScores, nation, region);

        // Lists built by GetBoardIdList end with four entries once both nation and region are set,
        // one more than the hand-made lists in TestAddNationAndRegion reach.
        AssertScores(localScores, nation, region, 4);
    }

    [UnitTest]
    public void TestOverrideNationAndRegion()
    {
        Highscore           highscore   = new Highscore("userId", "facebookId", "twitterId","twitterHandle","name","username", 100, null);
        LocalScores         localScores = new LocalScores();
        // Boards start with US national and regional ids. AssertScores allows one national and one
        // regional id, both derived for Sweden, so the update must replace the US entries rather
        // than add to them, and the count stays at four.
        Nation              nation      = Nation.GetNation("US");
        Region              region      = nation.GetRegion("alabama");
    
        foreach (BoardId boardId in new BoardId[] { new BoardId("a"), new BoardId("b"), new BoardId("c") })
        {
            List<string>    ids         = boardId.GetBoardIdList(nation,region,5);
            List<string>    names       = boardId.GetBoardNameList(boardId.id, nation, region, "Division 5");
            localScores.Add(new LocalScores.Score(boardId.id, ids, names, highscore));
        }

        nation = Nation.GetNation("SE");
        region = nation.GetRegion("vsterbottencounty");

        TurboNet.UpdateLocalScoresWithNation(localScores, nation, region);

        AssertScores(localScores, nation, region, 4);
    }

    [UnitTest]
    public void TestMixOverrideAndAdd()
    {
        Highscore           highscore   = new Highscore("userId", "facebookId", "twitterId","twitterHandle","name","username", 100, null);
        LocalScores         localScores = new LocalScores();
        Nation              nation      = Nation.GetNation("US");
        Region              region      = nation.GetRegion("alabama");
        
        foreach (BoardId boardId in new BoardId[] { new BoardId("a"), new BoardId("b"), new BoardId("c") })
        {
            List<string>    ids         = boardId.GetBoardIdList(nation,region,5);
            List<string>    names       = boardId.GetBoardNameList(boardId.id, nation, region, "Division 5");
            localScores.Add(new LocalScores.Score(boardId.id, ids, names, highscore));
        }
        
        foreach (BoardId boardId in new BoardId[] { new BoardId("e"), new BoardId("f"), new BoardId("g") })
        {
            // These three scores are built with no nation or region, yet after the update they are
            // expected to match the US-built ones at four entries each.
            List<string>    ids         = boardId.GetBoardIdList(null, null, 5);
            List<string>    names       = boardId.GetBoardNameList(boardId.id, null, null, "Division 5");
            localScores.Add(new LocalScores.Score(boardId.id, ids, names, highscore));
        }

        nation = Nation.GetNation("SE");
        region = nation.GetRegion("vsterbottencounty");

        TurboNet.UpdateLocalScoresWithNation(localScores, nation, region);

        AssertScores(localScores, nation, region, 4);
    }

    [UnitTest]
    public void TestRemoveNationAndRegion()
    {
        Highscore           highscore   = new Highscore("userId", "facebookId", "twitterId","twitterHandle","name","username", 100, null);
        LocalScores         localScores = new LocalScores();
        Nation              nation      = Nation.GetNation("SE");
        Region              region      = nation.GetRegion("vsterbottencounty");
        
        foreach (BoardId boardId in new BoardId[] { new BoardId("a"), new BoardId("b"), new BoardId("c") })
        {
            List<string>    ids         = boardId.GetBoardIdList(nation,region,5);
            List<string>    names       = boardId.GetBoardNameList(boardId.id, nation, region, "Division 5");
            localScores.Add(new LocalScores.Score(boardId.id, ids, names, highscore));
        }

        // Clearing both is expected to strip the national and regional entries, leaving two per
        // score with none of either kind.
        nation = null;
        region = null;

        TurboNet.UpdateLocalScoresWithNation(localScores, nation, region);
        AssertScores(localScores, nation, region, 2);
    }

    [UnitTest]
    public void TestRemoveRegion()
    {
        Highscore           highscore   = new Highscore("userId", "facebookId", "twitterId","twitterHandle","name","username", 100, null);
        LocalScores         localScores = new LocalScores();
        Nation              nation      = Nation.GetNation("SE");
        Region              region      = nation.GetRegion("vsterbottencounty");
        
        foreach (BoardId boardId in new BoardId[] { new BoardId("a"), new BoardId("b"), new BoardId("c") })
        {
            List<string>    ids         = boardId.GetBoardIdList(nation,region,5);
            List<string>    names       = boardId.GetBoardNameList(boardId.id, nation, region, "Division 5");
            localScores.Add(new LocalScores.Score(boardId.id, ids, names, highscore));
        }

        nation = Nation.GetNation("SE");
        // Dropping only the region is expected to leave three entries per score: one national and
        // none regional.
        region = null;

        TurboNet.UpdateLocalScoresWithNation(localScores, nation, region);

        AssertScores(localScores, nation, region, 3);
    }

    /// <summary>
    /// Checks every score in the collection against the nation and region given to the update,
    /// counting national and regional ids. It also checks that each such entry's name is the first
    /// name plus a space and the nation's or region's name.
    /// </summary>
    private void AssertScores(LocalScores localScores, Nation nation, Region region, int numBoardsPerScore)
    {
        foreach (LocalScores.Score score in localScores)
        {
            Assert.Equal(numBoardsPerScore, score.boardIds.Count);
            Assert.Equal(numBoardsPerScore, score.boardNames.Count);
            // The update is expected to leave no score marked as uploaded.
            Assert.True(!score.uploaded);

            // Index 0 is taken as the global board, the base from which GetNationalId and
            // GetRegionalId derive the expected local ids.
            BoardId     globalBoardId   = new BoardId(score.boardIds[0]);
            string      globalBoardName = score.boardNames[0];
            int         countNation     = 0;
            int         countRegion     = 0;

            for (int i=0; i<score.boardIds.Count; i++)
            {
                Assert.True(score.boardIds[i] != null);
                Assert.True(score.boardNames[i] != null);

                BoardId     boardId     = new BoardId(score.boardIds[i]);

                // The national and regional checks are separate ifs, and the per-kind counts are
                // compared only after the loop ends.
                if (boardId.IsNation())
                {
                    Assert.True(boardId.id == globalBoardId.GetNationalId(nation));
                    Assert.True(score.boardNames[i] == globalBoardName + " " + nation.name);
                    countNation++;
                }

                if (boardId.IsRegion())
                {
                    Assert.True(boardId.id == globalBoardId.GetRegionalId(nation, region));
                    Assert.True(score.boardNames[i] == globalBoardName + " " + region.name);
                    countRegion++;
                }
            }

            // A null nation means no national id may appear, otherwise exactly one must; the same
            // rule holds for the region.
            Assert.True(nation == null ? countNation == 0 : countNation == 1);
            Assert.True(region == null ? countRegion == 0 : countRegion == 1);
        }
    }
}
