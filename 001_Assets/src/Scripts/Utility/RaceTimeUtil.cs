using System;

/// <summary>
/// Race times are seconds (float); scores are the same times in whole milliseconds, lower is better.
/// Zero or less is no time.
/// </summary>
public static class RaceTimeUtil
{
	public static long? TimeToScore(float time)
	{
		return IsValid(time) ? (long?)System.Math.Round(time * 1000.0) : null;
	}

	public static float? ScoreToTime(long? score)
	{
		return IsValid(score) ? (float?)(score.Value / 1000.0f) : null;
	}

	public static bool IsValid(long? score)
	{
		return score.HasValue && score.Value > 0;
	}

	public static bool IsValid(float? time)
	{
		return time.HasValue && time.Value > 0.0f && !float.IsInfinity(time.Value) && !float.IsNaN(time.Value);
	}

	/// <summary>"m:ss.fff", or invalidText.</summary>
	public static string FormatTime(float? time, string invalidText)
	{
		return IsValid(time) ? FormatScore(TimeToScore(time.Value), invalidText) : invalidText;
	}

	public static string FormatScore(long? score, string invalidText)
	{
		if (!IsValid(score))
		{
			return invalidText;
		}
		long milliseconds = score.Value;
		return string.Format("{0}:{1:00}.{2:000}", milliseconds / 60000, milliseconds / 1000 % 60, milliseconds % 1000);
	}
}
