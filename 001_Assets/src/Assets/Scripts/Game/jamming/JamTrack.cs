/*
 * Init shows one level of a round and sets up the round's event. StashRestore rebuilds the menu by
 * calling Init again with the fields marked RestoreFromStash; level is derived again rather than
 * stashed. When the track file is missing, Play opens an activity popup and starts a WWW download.
 * Update checks it each frame, and once it is done writes the bytes to level.filename and starts
 * the level. Closing the popup drops the download, so Update ignores it.
 */
using UnityEngine;
using Drasania.Net;

/// <summary>
/// One level of a jam round: its name and the player's best, its leaderboard, and Play, which downloads the
/// track data first when it is not on the device yet.
/// </summary>
public class JamTrack : JamMenu
{
    [SerializeField]
    private UILabel title;
    [SerializeField]
    private UILabel bestScore;
    [SerializeField]
    private GameObject playButton;

    [RestoreFromStash]
    private JamRound jamRound;
    [RestoreFromStash]
    private int levelIndex;
    /// <summary>
    /// Not stashed; Init takes it from jamRound.levels at levelIndex, which must be in range.
    /// </summary>
    private JamRound.Level level;
    [RestoreFromStash]
    private bool isCurrentRound;
    /// <summary>
    /// Null when no download is pending.
    /// </summary>
    private WWW trackDownload;

    public void Init(JamRound jamRound, int levelIndex, bool isCurrentRound)
    {
        this.jamRound = jamRound;
        this.isCurrentRound = isCurrentRound;
        this.levelIndex = levelIndex;
        level = jamRound.levels[levelIndex];

        title.text = string.IsNullOrEmpty(level.LocalName) ? level.name : level.LocalName;
        bestScore.text = level.GetScoreText();
        // Play is shown only for the current round while it is still open.
        playButton.SetActive(isCurrentRound && !jamRound.isClosed);

        SetupEvent(GetEvent(jamRound, isCurrentRound), runOnlyOnce: false);
    }

    public override void StashRestore()
    {
        Init(jamRound, levelIndex, isCurrentRound);
    }

    void OnClickPlay()
    {
        TrackDescriptor track = level.CreateTrackDescriptor();
        if (track.hasTrackData)
        {
            GameSystem.StartLevel(GameSystem.GameMode.Jam, track);
            return;
        }

        ActivityPopup.Show("Downloading track...", popup =>
        {
            // Closing the popup forgets the download, so Update never handles its result.
            trackDownload = null;
        });
        trackDownload = new WWW(level.trackUrl);
    }

    void OnClickLeaderboard()
    {
        MenuSystem ms = MonoSingleton<MenuSystem>.instance;
        TrackLeaderboard trackLeaderboard = ms.CreateMenu<TrackLeaderboard>();
        trackLeaderboard.Init(level.CreateTrackDescriptor(), false, isCurrentRound && !jamRound.isClosed, GetEvent(jamRound, isCurrentRound));
        ms.Push(trackLeaderboard);
    }

    protected override void Update()
    {
        base.Update();

        if (trackDownload == null || !trackDownload.isDone)
        {
            return;
        }

        // Cleared before handling so that a later frame cannot handle the same result again.
        WWW download = trackDownload;
        trackDownload = null;
        MonoSingleton<PopupSystem>.instance.Pop();
        if (!string.IsNullOrEmpty(download.error))
        {
            Alert.ShowError("Could not download the track.", download.error, Alert.Type.Ok, null);
            return;
        }

        // The directory is created first because WriteAllBytes does not create it.
        System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(level.filename));
        System.IO.File.WriteAllBytes(level.filename, download.bytes);
        // A fresh descriptor is made after the file is written, rather than reusing the one from
        // OnClickPlay.
        GameSystem.StartLevel(GameSystem.GameMode.Jam, level.CreateTrackDescriptor());
    }
}
