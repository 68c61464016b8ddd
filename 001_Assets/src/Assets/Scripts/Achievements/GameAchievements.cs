using Drasania.Net;

/// <summary>
/// The game's events that unlock achievements.
/// </summary>
public static class GameAchievements
{
	/// <summary>No achievement of the game's set is won by a login.</summary>
	public static void LoginTurboNet()
	{
	}

	/// <summary>No achievement of the game's set is won by a colour change.</summary>
	public static void CustomizeChangedBikeColor()
	{
	}

	/// <summary>Reaching the top jam division (1) wins the Red Bull helmet, which it requires.</summary>
	public static void CheckReachDivision(JamDivision jamDivision)
	{
		if (jamDivision.division == 1)
		{
			Unlock("jam_reach_division_1");
		}
	}

	static void Unlock(string id)
	{
		MonoSingleton<AchievementSystem>.instance.GetAchievement(id).Unlock(Achievements.DisplayMode.None);
	}
}
