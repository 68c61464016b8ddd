/*
 * Drives a LeaderboardPanel from TurboNet's leaderboard manager. Load signs in if needed and
 * fetches the first page, and later pages load when the panel asks for more. The login, each
 * fetch, the replay download and the profile request are held in fields and polled from Update.
 * Fields marked RestoreFromStash let StashRestore call Load again with the same board, title and
 * score option.
 */
using System;
using UnityEngine;
using Drasania.Net;

/// <summary>
/// The world leaderboard of a track (or of a whole jam round), page by page, with the player's own score when
/// it is not on the board yet, skinned by the jam round's event when there is one. A row's play button races the
/// track against that entry's run. Back from that race, the board shows again from the stash.
/// </summary>
public class TrackLeaderboard : JamMenu
{
    [SerializeField]
    private UILabel title;
    [SerializeField]
    private LeaderboardPanel leaderboardPanel;

    [RestoreFromStash]
    private TrackDescriptor track;
    private ReplayDownloader replayDownloader;
    [RestoreFromStash]
    private string boardId;
    [RestoreFromStash]
    private string titleText;
    [RestoreFromStash]
    private LeaderboardPanel.Type type;
    [RestoreFromStash]
    private bool showPlayerScore;
    [RestoreFromStash]
    private bool hadTakenFirst;
    private LeaderboardManager.CachedLeaderboard leaderboard;
    private TurboNetLoginFlow login;
    private AuthenticatedClient client;

    public void Init(TrackDescriptor track, bool hadTakenFirst, bool showPlayerScore, CachedEvent evnt = null)
    {
        this.hadTakenFirst = hadTakenFirst;
        this.track = track;
        // Jam tracks use the jam panel type and other tracks the career type; InitCombined uses
        // the combined jam type instead.
        type = track.isJamTrack ? LeaderboardPanel.Type.Jam : LeaderboardPanel.Type.Career;
        Load(track.boardId.id, track.name, showPlayerScore);
        if (evnt != null)
        {
            SetupEvent(evnt, runOnlyOnce: false);
        }
    }

    public void InitCombined(BoardId boardId, string title, bool showPlayerScore)
    {
        type = LeaderboardPanel.Type.JamCombined;
        Load(boardId.id, title, showPlayerScore);
    }

    public override void StashRestore()
    {
        Load(boardId, titleText, showPlayerScore);
    }

    private void Load(string boardId, string titleText, bool showPlayerScore)
    {
        // The boards are the connected user's: log in first, then go on.
        if (!MonoSingleton<TurboNet>.instance.IsAuthenticated())
        {
            // After sign-in, Load runs again with the same arguments; failure and cancel both call
            // DoBack.
            login = new TurboNetLoginFlow(gameObject, "track_leaderboard", delegate
            {
                login = null;
                Load(boardId, titleText, showPlayerScore);
            }, DoBack, DoBack);
            login.Start();
            return;
        }
        this.boardId = boardId;
        this.showPlayerScore = showPlayerScore;
        this.titleText = titleText;
        title.text = titleText;
        leaderboardPanel.type = type;

        leaderboardPanel.Init();
        leaderboardPanel.ShowActivityIndicator(true).ApplyChanges();
        leaderboardPanel.onLoadMoreRequest = LoadMore;

        // The first page replaces the panel's contents through ShowFirstPage.
        Fetch(MonoSingleton<TurboNet>.instance.leaderboardManager.FetchWorldLeaderboard(boardId), ShowFirstPage);
    }

    private void LoadMore(Leaderboard lastPage)
    {
        // Does nothing while a fetch is pending or when the last page has no cursor.
        if (leaderboard == null && !string.IsNullOrEmpty(lastPage.cursor))
        {
            Fetch(MonoSingleton<TurboNet>.instance.leaderboardManager.FetchNextLeaderboard(lastPage), page =>
            {
                leaderboardPanel.InsertRemoteBoard(page).ApplyChanges(false);
            });
        }
    }

    private void Fetch(LeaderboardManager.CachedLeaderboard cachedLeaderboard, Action<Leaderboard> onPage)
    {
        // Only one fetch is tracked at a time. Both of its outcomes clear the field, which lets
        // LoadMore fetch again.
        leaderboard = cachedLeaderboard;
        leaderboard.onUpdate = page =>
        {
            leaderboard = null;
            onPage(page);
        };
        leaderboard.onFail = status =>
        {
            leaderboard = null;
            // A failed fetch keeps the rows already shown and offers a retry.
            leaderboardPanel.ShowActivityIndicator(false).ShowRetry(true).ApplyChanges(false);
        };
    }

    private void ShowFirstPage(Leaderboard page)
    {
        leaderboardPanel.Clear().InsertRemoteBoard(page);

        TurboNet turboNet = MonoSingleton<TurboNet>.instance;
        LocalScores localScores = turboNet.GetLocalScores();
        // The local score is added only when showPlayerScore is set, the player is not on this
        // page and a local score exists for this board.
        bool isOnBoard = turboNet.user != null && page.GetScore(turboNet.user.userId) != null;
        if (showPlayerScore && !isOnBoard && localScores != null && localScores.FindScore(boardId) != null)
        {
            leaderboardPanel.InsertMissingSelf(localScores.FindScore(boardId));
        }

        leaderboardPanel.ShowActivityIndicator(false).ShowMessageIfEmpty(true).ApplyChanges();
        if (hadTakenFirst)
        {
            leaderboardPanel.ScrollToTopInstant();
        }
    }

    /// <summary>A row's play button (arguments: userId, realName, username, type, hasScore, score, ...).</summary>
    private void OnClickPlay(MenuButton.ClickEvent e)
    {
        TurboNet turboNet = MonoSingleton<TurboNet>.instance;
        replayDownloader = new ReplayDownloader(turboNet.game, turboNet.gameVersion, turboNet.platform, "0.6", turboNet.user);
        var profile = new Profile { userId = e.arguments[0], name = e.arguments[2] };
        var type = (LeaderboardItem.ItemType)Enum.Parse(typeof(LeaderboardItem.ItemType), e.arguments[3]);
        // arguments[4] says whether arguments[5] holds a score. For example, "True" and "1500"
        // give 1500, while "False" gives null.
        long? score = bool.Parse(e.arguments[4]) ? long.Parse(e.arguments[5]) : (long?)null;
        // The opponent carries the nation of their public profile (getuserdata), which the country achievement compares.
        Action play = () => LeaderboardPanel.WatchOrPlay(replayDownloader, track, boardId, profile, type, score, new GameSystemSettings());
        var publicProfile = new PublicProfile();
        client = turboNet.InstantiateAuthenticatedClient();
        // The race starts either way: on success with the opponent's nation copied from the filled
        // public profile, and on failure without it.
        client.GetUserData(profile.userId, synchronizables => { profile.nation = publicProfile.nation; play(); }, (status, message) => play(), publicProfile);
    }

    protected override void Update()
    {
        base.Update();

        if (replayDownloader != null)
        {
            replayDownloader.Poll();
        }

        if (login != null)
        {
            login.Poll();
        }
        if (client != null)
        {
            client.Poll();
        }
        // The field becomes null once one of the callbacks set in Fetch has run, which ends
        // polling for that fetch.
        if (leaderboard != null)
        {
            leaderboard.Poll();
        }
    }
}
