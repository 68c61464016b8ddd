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

	/// <summary>
	/// A finished race counts: every race an attempt, a jam race a jam attempt; the career's completed and aced tracks;
	/// a race against a jam player, or against a player of the country's leaderboard.
	/// </summary>
	public static void RaceFinished(GameSystem game)
	{
		if (Count("social_attempts") >= 1000)
		{
			Unlock("social_1000_attempts");
		}
		if (game.gameMode == GameSystem.GameMode.Jam)
		{
			Count("jam_attempts");
			if (game.opponents.Length > 0)
			{
				Unlock("race_against_1_jam_players");
			}
		}
		bool timeAttack = game.gameMode == GameSystem.GameMode.ReplayAttack || game.gameMode == GameSystem.GameMode.CAREER_RACE;
		if (timeAttack && game.opponent != null && !game.isPlayingAgainstMyself && PublicProfile.GetMe().nation != null
			&& game.opponent.profile.nation == PublicProfile.GetMe().nation)
		{
			Unlock("race_against_1_country_leaderboard_players");
		}
		int completed, aced;
		Divisions.instance.CountCompletedTracks(out completed, out aced);
		foreach (int tracks in new[] { 4, 9, 18, 36 })
		{
			if (completed >= tracks)
			{
				Unlock("career_beat_" + tracks + "_tracks");
			}
		}
		foreach (int aces in new[] { 4, 21, 32 })
		{
			if (aced >= aces)
			{
				Unlock("career_beat_" + aces + "_aces");
			}
		}
		MonoSingleton<AchievementSystem>.instance.Save();
	}

	/// <summary>Counts one more in the achievement variable (kept on the server, the highest count winning); the new count.</summary>
	static int Count(string variable)
	{
		AchievementSystem achievements = MonoSingleton<AchievementSystem>.instance;
		int count = achievements.GetVariable<int>(variable, 0) + 1;
		achievements.SetVariable<int>(variable, count);
		achievements.MarkVariableAsPersisting(variable, Achievements.MergeOperator.Max);
		return count;
	}

	static void Unlock(string id)
	{
		MonoSingleton<AchievementSystem>.instance.GetAchievement(id).Unlock(Achievements.DisplayMode.None);
	}
}
