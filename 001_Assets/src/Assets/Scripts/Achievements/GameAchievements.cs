using Drasania.Net;

/// <summary>
/// The game's events that unlock achievements.
/// </summary>
public static class GameAchievements
{
	public static void LoginTurboNet()
	{
		Unlock("turbonet_login");
	}

	public static void CustomizeChangedBikeColor()
	{
		Unlock("customize_bike_color");
	}

	/// <summary>Reaching the top jam division (1) wins the Red Bull helmet.</summary>
	public static void CheckReachDivision(JamDivision jamDivision)
	{
		if (jamDivision.division == 1)
		{
			Unlock("redbull_helmet");
		}
	}

	static void Unlock(string id)
	{
		MonoSingleton<AchievementSystem>.instance.GetAchievement(id).Unlock(Achievements.DisplayMode.None);
	}
}
