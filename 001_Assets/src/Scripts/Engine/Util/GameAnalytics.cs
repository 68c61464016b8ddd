using UnityEngine;
using Drasania.Net;

/// <summary>Game events reported to the analytics service.</summary>
public static class GameAnalytics
{
	// The premium rounds left at the last jam round entered; a drop since then is what was spent.
	const string premiumRoundsLeftKey = "premiumRoundsLeft";

	public static void SpendPremiumRounds(JamRound jamRound)
	{
		int left = (int)jamRound.premiumRoundsLeft;
		int spent = PlayerPrefs.GetInt(premiumRoundsLeftKey, left) - left;
		if (spent > 0)
		{
			TalkingData.logEvent("premium_rounds_spent_" + spent + "_round" + jamRound.roundNumber);
		}
		PlayerPrefs.SetInt(premiumRoundsLeftKey, left);
		PlayerPrefs.Save();
	}

	/// <summary>Reports what describes the player for this session: the equipped bike and the rockets owned.</summary>
	public static void UpdateSessionUserProperties()
	{
		TalkingData.logEvent("user_bike_class_" + PublicProfile.GetMe().bikeClass);
		TalkingData.logEvent("user_rockets_" + MonoSingleton<Purchases>.instance.GetNumberOfAvailableRockets());
	}
}
