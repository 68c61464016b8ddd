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

	static void Unlock(string id)
	{
		MonoSingleton<AchievementSystem>.instance.GetAchievement(id).Unlock(Achievements.DisplayMode.None);
	}
}
