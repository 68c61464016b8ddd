// Stand-in for the Gumbler SDK (real-money challenges run by the Gumbler app): the device has no Gumbler app;
// the setting GUMBLER_MATCH ("id=7&seed=42&stake=5&currency=USD&pot=10&opponent=Bob") is a match the app opened
// the game with, pending until the game listens for it. Results and app starts are logged. Like the app, it keeps
// the match reported ongoing in the player's folder (GumblerOngoingMatch.txt) until its result is reported, so a
// game that ended mid-match finds the old match result at its next start.
using System;
using System.IO;
using System.Linq;
using UnityEngine;

public class GumblerMatch
{
	long seed0, matchId, participantId;
	string customStake, stake, currencyString, totalPot;
	bool isPublic;
	GumblerMatchParticipant[] participants = new GumblerMatchParticipant[0];

	// The player (participant 1) against the opponent (participant 2).
	internal GumblerMatch(long matchId, long seed, string stake, string currency, string pot, string opponent)
	{
		this.matchId = matchId;
		seed0 = seed;
		this.stake = stake;
		currencyString = currency;
		totalPot = pot;
		participantId = 1;
		participants = new[] { new GumblerMatchParticipant("{\"participantId\": 1}"), new GumblerMatchParticipant("{\"participantId\": 2, \"participantNameFirstPart\": \"" + opponent + "\"}") };
	}

	public long getSeed0() { return seed0; }
	public string getCustomStake() { return customStake; }
	public string getStake() { return stake; }
	public string getCurrencyString() { return currencyString; }
	public string getTotalPot() { return totalPot; }
	public long getMatchId() { return matchId; }
	public bool getIsPublic() { return isPublic; }
	public GumblerMatchParticipant[] getParticipants() { return participants; }
	public long getParticipantId() { return participantId; }
}

public class GumblerMatchResult
{
	long matchId;

	internal GumblerMatchResult(long matchId)
	{
		this.matchId = matchId;
	}

	public long getMatchId() { return matchId; }
}

public static class Gumbler
{
	// Raised when the Gumbler app opens the game with a match: a match pending when the game listens is handed over.
	public static event Action<GumblerMatch> openMatchEvent
	{
		add { if (match != null) value(match); }
		remove { }
	}

	static GumblerMatch match;

	static string ongoingFile { get { return Path.Combine(Application.persistentDataPath, "GumblerOngoingMatch.txt"); } }

	public static void Create()
	{
		string setting = Environment.GetEnvironmentVariable("GUMBLER_MATCH");
		match = null;
		if (!string.IsNullOrEmpty(setting))
		{
			var p = setting.Split('&').Select(pair => pair.Split('=')).ToDictionary(pair => pair[0], pair => pair.Length > 1 ? pair[1] : "");
			match = new GumblerMatch(long.Parse(p["id"]), long.Parse(p["seed"]), p["stake"], p["currency"], p["pot"], p["opponent"]);
		}
		Debug.Log(match == null ? "Gumbler: SDK ready, no match pending" : "Gumbler: match " + match.getMatchId() + " pending");
	}

	public static bool isGumblerGame() { return match != null; }

	// The SDK is present in this build.
	public static bool isGumblerEnabled() { return true; }

	public static bool getIsGumblerDevelopmentMode() { return false; }

	public static GumblerMatch getMatch() { return match; }

	public static void clearMatch() { match = null; }

	// A match reported ongoing whose result was never reported.
	public static bool hasOldMatchResult() { return File.Exists(ongoingFile); }

	public static GumblerMatchResult getOldMatchResult() { return hasOldMatchResult() ? new GumblerMatchResult(long.Parse(File.ReadAllText(ongoingFile))) : null; }

	public static void reportMatchResult(long score, string scoreString) { Report("result " + score + " (" + scoreString + ")"); File.Delete(ongoingFile); }

	public static void reportMatchResultAutoLoss(string reason) { Report("auto loss: " + reason); File.Delete(ongoingFile); }

	public static void reportOngoingMatchResult(long score, string scoreString)
	{
		Report("ongoing " + score + " (" + scoreString + ")");
		if (match != null) File.WriteAllText(ongoingFile, match.getMatchId().ToString());
	}

	public static bool hasGumblerInstalled() { return false; }

	public static void startOrInstallGumbler() { Debug.Log("Gumbler: the Gumbler app is not installed; would open its store page"); }

	static void Report(string result)
	{
		Debug.Log("Gumbler: report " + result + (match != null ? " for match " + match.getMatchId() : " with no match open"));
	}
}
