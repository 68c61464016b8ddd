/*
 * Persistent singleton that connects the Gumbler match service to the game. On Init it subscribes
 * to match-open events, waits until no scene is loading, and shows a match dialog. Accepting
 * reports an ongoing placeholder result and starts a race on a track derived from the match seed.
 * Declining, forfeiting, auto-loss and result reporting each end by quitting the application. Two
 * first-time flags are cached lazily from PlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class GumblerHelper : MonoSingleton<GumblerHelper> {

	public const int gumblerBike = 6;

    string hasPlayedAGumblerRaceString = "hasPlayedAGumblerRace";
    string hasSeenOpenGumblerPopupString = "hasSeenOpenGumblerPopup";

    public bool isShowingGumblerMatchDialog = false;

    public bool isGumblerGame {
        get {
            return Gumbler.isGumblerGame();
        }
    }

    public bool isGumblerEnabled {
        get {
            return Gumbler.isGumblerEnabled();
        }
    }

    /// <summary>
    /// Null means not yet read from PlayerPrefs; the getter loads it once, stored as an int where 0
    /// (the default) means false.
    /// </summary>
    bool? m_hasPlayedAGumblerRace = null;
    public bool hasPlayedAGumblerRace {
        get {
            if(m_hasPlayedAGumblerRace == null) {
                m_hasPlayedAGumblerRace = Convert.ToBoolean(PlayerPrefs.GetInt(hasPlayedAGumblerRaceString, 0));
            }
            return (bool)m_hasPlayedAGumblerRace;
        }

        set {
            // Writes and saves only when the value changes or was never loaded, so repeated
            // identical sets avoid disk writes.
            if(m_hasPlayedAGumblerRace == null || m_hasPlayedAGumblerRace != value) {
                PlayerPrefs.SetInt(hasPlayedAGumblerRaceString, Convert.ToInt32(value));
                PlayerPrefs.Save();
                m_hasPlayedAGumblerRace = value;
            }
        }
    }

    bool? m_hasSeenOpenGumblerPopup = null;
    public bool hasSeenOpenGumblerPopup {
        get {
            if (m_hasSeenOpenGumblerPopup == null) {
                m_hasSeenOpenGumblerPopup = Convert.ToBoolean(PlayerPrefs.GetInt(hasSeenOpenGumblerPopupString, 0));
            }
            return (bool)m_hasSeenOpenGumblerPopup;
        }

        set {
            if (m_hasSeenOpenGumblerPopup == null || m_hasSeenOpenGumblerPopup != value) {
                PlayerPrefs.SetInt(hasSeenOpenGumblerPopupString, Convert.ToInt32(value));
                PlayerPrefs.Save();
                m_hasSeenOpenGumblerPopup = value;
            }
        }
    }

    protected override void Init() {
        // Kept across scene loads so the event handler and its coroutines outlive the scene that
        // created them.
        DontDestroyOnLoad(gameObject);

        Gumbler.Create();
        Gumbler.openMatchEvent += (GumblerMatch match) => {
            StartCoroutine(PresentMatchCoroutine(match));
        };
	}

    public static void ReturnToGumblerApp() {
        Application.Quit();
    }

    /// <summary>
    /// The int cast of the match seed picks the track, and settings are left at their defaults. The
    /// race counter treats null as 0, so null becomes 1 and 3 becomes 4. It is saved before the
    /// level starts.
    /// </summary>
    static void LoadGumblerGame(GumblerMatch match) {
        int seed = (int)match.getSeed0();
        TrackDescriptor track = TrackDescriptor.GetRandomFactoryInstalledTrackDescriptor(seed);

        GameSystemSettings settings = new GameSystemSettings();
        int? numGumblerRaces = (GamePrefs.numGumblerRaces ?? 0) + 1;
        var dict = new Dictionary<string, string>();
        dict.Add("gumbler.races", numGumblerRaces.ToString());

        GamePrefs.numGumblerRaces = numGumblerRaces;
        GamePrefs.Save();
        GameSystem.StartLevel(GameSystem.GameMode.Gumbler, track, settings);
    }

    public void FindAndPresentMatch() {
        GumblerMatch match = Gumbler.getMatch();

        if(match != null) {
            PresentMatch(match);
        } else {
            Debug.LogError("No match available");

            Alert.Show("Error", "No Gumbler match found, exiting...", Alert.Type.Ok, delegate(MessagePopup popup, string action) {
                ReturnToGumblerApp();
            });
        }
    }

    /// <summary>
    /// Yields one frame per loop until scene loading ends, so the dialog is not shown mid-load.
    /// </summary>
    public IEnumerator PresentMatchCoroutine(GumblerMatch match) {
        while (SceneLoader.isLoading) {
            yield return 0;
        }

        PresentMatch(match);
    }

    public void WantsToPause() {
        // Only the "forfeit" action reports a loss and quits; cancel or the back action just
        // closes the popup.
        Alert.Show("Forfeit", "Are you stuck?\nYou can forfeit this challenge.", delegate(MessagePopup popup, string action) {
            if(action == "forfeit") {
                Gumbler.reportMatchResultAutoLoss("Voluntary forfeit");
                ReturnToGumblerApp();
            }
        }, false, "backAction",
        new Alert.Button("Forfeit", "forfeit"),
        new Alert.Button("Cancel", "cancel"));
    }
    
    public static void AutoLoss(string reason) {
        // Does nothing unless a GameSystem exists and is running a Gumbler race.
        if(MonoSingleton<GameSystem>.hasInstance && MonoSingleton<GameSystem>.instance.gameMode == GameSystem.GameMode.Gumbler) {
            var dict = new Dictionary<string,string>();
            dict.Add("reason", reason);

            Gumbler.reportMatchResultAutoLoss(reason);
            ReturnToGumblerApp();
        }
    }

    public static void ReportResult(long? score)
    {
        // "N/A" is the fallback text passed to the score formatter.
        Gumbler.reportMatchResult(score.Value, RaceTimeUtil.FormatScore(score, "N/A"));
        ReturnToGumblerApp();
    }

    public void PresentMatch(GumblerMatch match) {
        // Turns the Gumbler button on persistently once any match is presented.
        if(!Config.instance.enableGumblerButton) {
            Config.instance.enableGumblerButton = true;
            Config.instance.Save();
        }

        // Without a custom stake, the stake and pot show their amounts plus the currency string;
        // with one, the custom stake and the bare pot value are shown.
        string stake = string.IsNullOrEmpty(match.getCustomStake()) ? match.getStake() + " " + match.getCurrencyString() : match.getCustomStake();
        string pot = string.IsNullOrEmpty(match.getCustomStake()) ? match.getTotalPot() + " " + match.getCurrencyString() : match.getTotalPot();

        // A stored old result with no match data, or one for this same match id, means the app
        // restarted during this match, so the race is scored as a loss instead of offered again.
        if (Gumbler.hasOldMatchResult() && (Gumbler.getOldMatchResult() == null || Gumbler.getOldMatchResult().getMatchId() == match.getMatchId()))
        {
            var message = string.Format("Restarting the application has resulted in a forfeit\n\nStake: {0}\nPot: {1}", stake, pot);
            Alert.Show("Lose", message, Alert.Type.Ok, delegate(MessagePopup popup, string action)
            {
                Gumbler.reportMatchResultAutoLoss("Crash/Cheat attempt");
            });
        }
        else
        {
            string message;
            if (match.getIsPublic()) {
                message = string.Format("You're playing a tournament\n\nStake: {0}\nPot: {1}\n\nAre you ready to race?", stake, pot);
            } else {
                var participants = new List<GumblerMatchParticipant>(match.getParticipants());
                var opponents = participants.Where(m => m.getId() != match.getParticipantId());
                // DefaultIfEmpty yields a single null when there are no opponents, so Aggregate
                // does not throw; the null is then replaced by "unknown". Two opponents give "A,
                // B".
                string opponentsString = opponents.Select(m => m.getNameFirstPart()).DefaultIfEmpty().Aggregate((a, b) => a + ", " + b);
                if(string.IsNullOrEmpty(opponentsString)) opponentsString = "unknown";

                message = string.Format("You're playing a challenge against {2}\n\nStake: {0}\nPot: {1}\n\nAre you ready to race?", stake, pot, opponentsString);
            }

            Alert.Show("Challenge", message, Alert.Type.YesNo, delegate(MessagePopup popup, string action)
            {
                // Any action other than this literal counts as declining: the match is cleared and
                // the app quits.
                if (action == "是")
                {
                    // Marks the match as in progress with long.MaxValue and "Playing..." before
                    // the level loads.
                    Gumbler.reportOngoingMatchResult(long.MaxValue, "Playing...");
                    LoadGumblerGame(match);
                }
                else
                {
                    Gumbler.clearMatch();
                    ReturnToGumblerApp();
                }
            });
        }
    }
}
