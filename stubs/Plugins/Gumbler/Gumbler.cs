// Stand-in for the Gumbler SDK (real-money challenges run by the Gumbler app): the device has no Gumbler app,
// so no match is ever opened or pending; results and app starts are logged.
using System;
using UnityEngine;

public class GumblerMatch
{
	long seed0, matchId, participantId;
	string customStake, stake, currencyString, totalPot;
	bool isPublic;
	GumblerMatchParticipant[] participants = new GumblerMatchParticipant[0];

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

	public long getMatchId() { return matchId; }
}

public static class Gumbler
{
	// Raised when the Gumbler app opens the game with a match; with no Gumbler app that never happens.
#pragma warning disable CS0067
	public static event Action<GumblerMatch> openMatchEvent;
#pragma warning restore CS0067

	static GumblerMatch match;

	public static void Create() { Debug.Log("Gumbler: SDK ready, no match pending"); }

	public static bool isGumblerGame() { return match != null; }

	// The SDK is present in this build.
	public static bool isGumblerEnabled() { return true; }

	public static bool getIsGumblerDevelopmentMode() { return false; }

	public static GumblerMatch getMatch() { return match; }

	public static void clearMatch() { match = null; }

	public static bool hasOldMatchResult() { return false; }

	public static GumblerMatchResult getOldMatchResult() { return null; }

	public static void reportMatchResult(long score, string scoreString) { Report("result " + score + " (" + scoreString + ")"); }

	public static void reportMatchResultAutoLoss(string reason) { Report("auto loss: " + reason); }

	public static void reportOngoingMatchResult(long score, string scoreString) { Report("ongoing " + score + " (" + scoreString + ")"); }

	public static bool hasGumblerInstalled() { return false; }

	public static void startOrInstallGumbler() { Debug.Log("Gumbler: the Gumbler app is not installed; would open its store page"); }

	static void Report(string result)
	{
		Debug.Log("Gumbler: report " + result + (match != null ? " for match " + match.getMatchId() : " with no match open"));
	}
}
