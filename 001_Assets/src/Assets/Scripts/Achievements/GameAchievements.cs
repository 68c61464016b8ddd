using System;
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
		// Count adds this race before the check, so the thousandth finished race unlocks it.
		if (Count("social_attempts") >= 1000)
		{
			Unlock("social_1000_attempts");
		}
		if (game.gameMode == GameSystem.GameMode.Jam)
		{
			Count("jam_attempts");
			// Whole days since DateTime's epoch in local time, so the day changes at local
			// midnight.
			int today = (int)(DateTime.Now.Ticks / TimeSpan.TicksPerDay);
			// Example: races on days 100, 101 and 102 make a run of 3; a gap to 104 starts again
			// at 1.
			if (CountInRow("jam_races_consecutive_days", "jam_race_day", today) >= 3)
			{
				Unlock("jam_race_3_days_consecutively");
			}
			// Any jam opponent at all is enough.
			if (game.opponents.Length > 0)
			{
				Unlock("race_against_1_jam_players");
			}
			if (game.opponents.Length > 0 && game.didPlayerWin)
			{
				AchievementSystem achievements = MonoSingleton<AchievementSystem>.instance;
				// The first win of a new day resets the day's win count before counting this one.
				if (achievements.GetVariable<int>("jam_race_win_day", 0) != today)
				{
					achievements.SetVariable<int>("jam_race_wins_today", 0);
					achievements.SetVariable<int>("jam_race_win_day", today);
				}
				int winsToday = achievements.GetVariable<int>("jam_race_wins_today", 0) + 1;
				achievements.SetVariable<int>("jam_race_wins_today", winsToday);
				if (winsToday >= 3)
				{
					Unlock("jam_win_against_3_players_today");
				}
				JamManager jamManager = MonoSingleton<TurboNet>.instance.jamManager;
				// Without a jam manager or a cached round, the round streak is neither counted nor
				// checked.
				JamRound round = jamManager != null ? jamManager.cachedJamRound.Get() : null;
				if (round != null && CountInRow("jam_races_won_consecutive_jam_rounds", "jam_race_win_round", (int)round.roundNumber) >= 3)
				{
					Unlock("jam_win_3_rounds_consecutively");
				}
			}
		}
		bool timeAttack = game.gameMode == GameSystem.GameMode.ReplayAttack || game.gameMode == GameSystem.GameMode.CAREER_RACE;
		// CAREER_RACE has ReplayAttack's value, so only ReplayAttack races pass; nations must be
		// set and equal.
		if (timeAttack && game.opponent != null && !game.isPlayingAgainstMyself && PublicProfile.GetMe().nation != null
			&& game.opponent.profile.nation == PublicProfile.GetMe().nation)
		{
			Unlock("race_against_1_country_leaderboard_players");
		}
		int completed, aced;
		Divisions.instance.CountCompletedTracks(out completed, out aced);
		// Every reached threshold unlocks; 10 completed tracks unlocks both the 4 and the 9 track
		// achievements.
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
		// One save after all the changes of this race.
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

	/// <summary>Counts the days (or rounds) in a row: the first time in <paramref name="period"/> adds one to the count
	/// when the last was the period before, else starts it again at one; the count.</summary>
	static int CountInRow(string variable, string lastPeriodVariable, int period)
	{
		AchievementSystem achievements = MonoSingleton<AchievementSystem>.instance;
		int last = achievements.GetVariable<int>(lastPeriodVariable, 0);
		if (last != period)
		{
			// The same period leaves the count alone; the next period adds one; any other starts
			// again at 1.
			achievements.SetVariable<int>(variable, last == period - 1 ? achievements.GetVariable<int>(variable, 0) + 1 : 1);
			achievements.SetVariable<int>(lastPeriodVariable, period);
		}
		return achievements.GetVariable<int>(variable, 0);
	}

	static void Unlock(string id)
	{
		MonoSingleton<AchievementSystem>.instance.GetAchievement(id).Unlock(Achievements.DisplayMode.None);
	}
}
