/*
 * Fetches a leaderboard entry's replay with a request handler signed as the given user. It writes
 * the replay under Documents/Replays and starts a race against it. The request only completes, and
 * the race only starts, while the owner keeps calling Poll.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Drasania.Net;

/// <summary>
/// Downloads the replay of a leaderboard entry (servlet "getreplay" {boardId, userId} -> {replay: base64 blob})
/// into Documents/Replays and starts the race against it. The screen that holds it polls it.
/// </summary>
public class ReplayDownloader : Pollable {
    readonly TNRequestHandler requestHandler;

    public ReplayDownloader(string game, string gameVersion, string platform, string protocolVersion, User user) {
        // With no user the handler is built with a null id and password.
        requestHandler = new TNRequestHandler(game, gameVersion, platform, protocolVersion,
            user != null ? user.userId : null, user != null ? user.password : null);
    }

    public void DownloadAndPlayReplay(TrackDescriptor track, string boardId, Profile profile, GameSystemSettings settings, GameSystem.GameMode mode, bool againstMyself = false) {
        var data = new Dictionary<string, object> { { "boardId", boardId }, { "userId", profile.userId } };
        // This callback runs from inside Poll, once the server has answered.
        requestHandler.SendRequest("getreplay", data, delegate(IDictionary<string, object> responseData, bool success, ResponseStatus status) {
            if (!success) {
                // When the response carries no errorMessage, the name of the status is shown
                // instead.
                Alert.ShowError(Language.Get("Failed"), responseData.GetValue<string>("errorMessage", status.ToString()));
                return;
            }
            // Each board and user pair gets one file, so fetching the same replay again overwrites
            // it.
            string path = Paths.Combine(Paths.DocumentsPath, "Replays", Paths.RemoveInvalidCharacters(boardId + "-" + profile.userId) + ".replay");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, Convert.FromBase64String(responseData.GetRequiredValue<string>("replay")));
            // The caller's settings object is changed in place before the level starts with it.
            settings.isPlayingAgainstMyself = againstMyself;
            GameSystem.StartLevel(mode, track, settings, new OpponentDetails(profile, path));
        });
    }

    public void Poll() {
        requestHandler.Poll();
    }
}
