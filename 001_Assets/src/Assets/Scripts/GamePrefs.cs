/*
 * Each property reads or writes one PlayerPrefs key. Nullable ints treat a missing key as null,
 * and assigning null deletes the key. Bools are stored as 0 or 1, and any nonzero value reads as
 * true.
 */
using UnityEngine;

/// <summary>
/// Small settings of the game kept in PlayerPrefs; Save() writes them.
/// </summary>
public static class GamePrefs
{
	public static int? lastEnteredJamRound
	{
		get { return GetNullableInt("lastEnteredJamRound"); }
		set { SetNullableInt("lastEnteredJamRound", value); }
	}

	public static int? numGumblerRaces
	{
		get { return GetNullableInt("numGumblerRaces"); }
		set { SetNullableInt("numGumblerRaces", value); }
	}

	public static int numTwitterFollowers
	{
		get { return PlayerPrefs.GetInt("numTwitterFollowers", 0); }
		set { PlayerPrefs.SetInt("numTwitterFollowers", value); }
	}

	public static bool isFacebookLiked
	{
		get { return PlayerPrefs.GetInt("isFacebookLiked", 0) != 0; }
		set { PlayerPrefs.SetInt("isFacebookLiked", value ? 1 : 0); }
	}

	public static bool isTwitterFollowed
	{
		get { return PlayerPrefs.GetInt("isTwitterFollowed", 0) != 0; }
		set { PlayerPrefs.SetInt("isTwitterFollowed", value ? 1 : 0); }
	}

	public static void Save()
	{
		PlayerPrefs.Save();
	}

	static int? GetNullableInt(string key)
	{
		// HasKey tells a stored 0 apart from a value that was never set: a stored 0 returns 0, not
		// null.
		return PlayerPrefs.HasKey(key) ? PlayerPrefs.GetInt(key, 0) : (int?)null;
	}

	static void SetNullableInt(string key, int? value)
	{
		if (value.HasValue)
		{
			PlayerPrefs.SetInt(key, value.Value);
		}
		else
		{
			// Deleting the key makes the next get return null.
			PlayerPrefs.DeleteKey(key);
		}
	}
}
