using UnityEngine;

/// <summary>Reports what happens around the menu's easter eggs to the game's analytics.</summary>
public static class EasterEggManager
{
	public static void State(string state)
	{
		TalkingData.logEvent("EasterEgg_" + state);
	}
}
