using System;
using System.IO;
using Drasania.Net;
using SharpUnit;
using UnityEngine;

public class ReplayDownloader_Test : TestCase
{
    public override void SetUp()
    {
        HTTPRequestHandler.SetWWWType(typeof(TestingWWW));
    }

    public override void TearDown()
    {
        HTTPRequestHandler.SetWWWType(typeof(RealWWW));
        EngineHost.Reset();
    }

    // A leaderboard entry is raced: its replay is downloaded and the race starts against it.
    [UnitTest]
    public void TestRaceDownloadedReplay()
    {
        var downloader = new ReplayDownloader("madskillsmotocross2", "1.0", "android", "0.6", null);
        var rival = new Profile { userId = "-rival-", name = "Rival" };
        var track = Divisions.instance.divisions[0].tracks[0];
        LeaderboardPanel.WatchOrPlay(downloader, track, "-board-", rival, LeaderboardItem.ItemType.OTHER, 61000, new GameSystemSettings());

        var www = (TestingWWW)HTTPRequestHandler.latestWww;
        TestUtils.ValidateTurboNetRequest(www, "getreplay", HTTPRequestHandler.latestParameters, new System.Collections.Generic.Dictionary<string, object> { { "boardId", "-board-" }, { "userId", "-rival-" } }, false);
        www.text = "{\"result\":\"SUCCESS\",\"replay\":\"" + Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes("61\n")) + "\"}";
        www.isDone = true;
        downloader.Poll();
        for (int i = 0; i < 3; i++)
            EngineHost.RunFrame();

        var opponent = MonoSingleton<GameSystem>.instance.opponent;
        Assert.Equal("Rival", opponent.name);
        Assert.Equal(3, File.ReadAllBytes(opponent.replayFilePath).Length);
        Assert.True(MonoSingleton<GameSystem>.instance.currentTrackDescriptor == track);
    }
}
