/*
 * Runs the client's logins and TurboNet calls over real HTTP against a TurboNetServer.Server
 * started for each test. SetUp starts it, points TURBONET_URL at it, logs in player gp-1 and
 * builds the AuthenticatedClient that every test uses; TearDown restores the variable, stops the
 * server and resets EngineHost. Each test issues a call, then PollUntil polls until that call's
 * callback sets a local. Any failure callback goes to Failed, which PollUntil then asserts on.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Drasania.Net;
using SharpUnit;
using UnityEngine;

// The client's Google Play login, user data, highscores, follows and replays against the server stand-in on a free loopback port.
public class TurboNetServer_Test : TestCase
{
    TurboNetServer.Server server;
    String savedUrl;
    String failure;
    User user;
    AuthenticatedClient client;

    public override void SetUp ()
    {
        server = new TurboNetServer.Server ();
        // The URL below is built from server.port, read after Start, so it names the port the
        // server actually took.
        server.Start (0);
        // Kept so TearDown can put back the caller's value, null included.
        savedUrl = Environment.GetEnvironmentVariable ("TURBONET_URL");
        Environment.SetEnvironmentVariable ("TURBONET_URL", "http://127.0.0.1:" + server.port + "/turbonet");
        // Real requests are needed here, since the server answers on a socket and not through
        // TestingWWW.
        HTTPRequestHandler.SetWWWType (typeof(RealWWW));
        failure = null;
        user = Login ("gp-1", "rider1");
        // The FollowManager is set here so TestFollowingList can pass it on to Followings.
        client = new AuthenticatedClient ("msm2", "1.0", "android", "0.6", user) { followManager = new FollowManager (null) };
    }

    public override void TearDown ()
    {
        Environment.SetEnvironmentVariable ("TURBONET_URL", savedUrl);
        server.Stop ();
        EngineHost.Reset ();
    }

    void Failed (ResponseStatus status, String message)
    {
        failure = status + " " + message;
    }

    void PollUntil (Action poll, Func<Boolean> done)
    {
        // Stops once the call is done, once a failure is recorded, or after 10 seconds. It polls
        // every 5 ms. The first assert below catches a failed call and the second a timeout.
        for (var end = DateTime.UtcNow.AddSeconds (10); !done () && failure == null && DateTime.UtcNow < end; Thread.Sleep (5)) {
            poll ();
        }
        Assert.Null (failure);
        Assert.True (done ());
    }

    User Login (String playerId, String alias)
    {
        User loggedIn = null;
        var login = new IdProviderLogin<GooglePlayCredentials> ("login/googleplay", "msm2", "1.0", "android",
            new GooglePlayCredentials (playerId, alias), u => loggedIn = u, Failed);
        // The login is driven by its own Poll, because no client exists yet.
        PollUntil (login.Poll, () => loggedIn != null);
        return loggedIn;
    }

    [UnitTest]
    public void TestGooglePlayLoginAndUserData ()
    {
        // Logging in again with the same player id must give the same user.
        Assert.Equal (user.userId, Login ("gp-1", "rider1").userId);
        var saved = false;
        client.SetUserData (new Dictionary<String, String> { { "garage", "{\"bikes\":3}" } }, new Dictionary<String, Boolean> { { "garage", false } },
            () => saved = true, Failed);
        PollUntil (client.Poll, () => saved);
        Dictionary<String, String> loaded = null;
        client.GetUserData (new List<String> { "garage" }, data => loaded = data, Failed);
        PollUntil (client.Poll, () => loaded != null);
        Assert.Equal ("{\"bikes\":3}", loaded ["garage"]);
    }

    [UnitTest]
    public void TestHighscoreInFriendLeaderboard ()
    {
        var sent = false;
        client.SetHighscore (new List<String> { "board-1" }, new List<String> { "Board 1" }, 61234, null, null, null, null, new byte[] { 1, 2, 3 },
            "uuid-1", () => sent = true, Failed);
        PollUntil (client.Poll, () => sent);
        Leaderboard leaderboard = null;
        client.GetFriendLeaderboard ("board-1", board => leaderboard = board, Failed);
        PollUntil (client.Poll, () => leaderboard != null);
        // The best entry of the sorted friend board is the score just sent, 61234.
        Assert.Equal (61234, leaderboard.GetSortedList () [0].score);
    }

    [UnitTest]
    public void TestFollowingList ()
    {
        // A second player, rider2, is created for the first user to follow.
        var other = Login ("gp-2", "rider2");
        List<AuthenticatedClient.ProcessedUser> processed = null;
        client.SetFollowing (users => processed = users, Failed, other.userId);
        PollUntil (client.Poll, () => processed != null);
        var followings = new Followings (user, client.followManager, null);
        followings.Refresh ();
        // Followings loads the followed users through the client's FollowManager after Refresh.
        PollUntil (followings.Poll, () => followings.isLoaded);
        Assert.Equal ("rider2", followings.GetUser (other.userId).username);
    }

    [UnitTest]
    public void TestReplayOfHighscore ()
    {
        var sent = false;
        client.SetHighscore (new List<String> { "board-1" }, new List<String> { "Board 1" }, 61234, null, null, null, null, new byte[] { 4, 5, 6 },
            "uuid-1", () => sent = true, Failed);
        PollUntil (client.Poll, () => sent);
        var downloader = new ReplayDownloader ("msm2", "1.0", "android", "0.6", user);
        downloader.DownloadAndPlayReplay (Divisions.instance.divisions [0].tracks [0], "board-1", new Profile { userId = user.userId, name = "rider1" },
            new GameSystemSettings (), GameSystem.GameMode.CAREER_RACE);
        // The downloader saves the replay as DocumentsPath/Replays/<board id>-<user id>.replay,
        // with invalid characters removed.
        var path = Paths.Combine (Paths.DocumentsPath, "Replays", Paths.RemoveInvalidCharacters ("board-1-" + user.userId) + ".replay");
        PollUntil (downloader.Poll, () => File.Exists (path));
        // Bytes 4, 5, 6 (000001 000000 010100 000110 in 6-bit groups) encode to "BAUG". So the
        // file holds exactly the replay bytes that were sent.
        Assert.Equal ("BAUG", Convert.ToBase64String (File.ReadAllBytes (path)));
    }
}
