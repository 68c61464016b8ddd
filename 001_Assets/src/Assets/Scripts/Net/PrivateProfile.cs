using UnityEngine;

/// <summary>
/// What the player has seen and done on this device that is not shown to others: tutorials seen and the
/// rate-us prompt. Kept in PlayerPrefs.
/// </summary>
public class PrivateProfile : MonoSingleton<PrivateProfile>
{
	/// <summary>The game version this build counts as rated when the player rates it (1.3.0).</summary>
	private const int currentVersion = 16973824;

	public int versionRated;

	public int rateUsShownNumberOfTimes;

	protected override void Init()
	{
		versionRated = PlayerPrefs.GetInt("versionRated", 0);
		rateUsShownNumberOfTimes = PlayerPrefs.GetInt("rateUsShownNumberOfTimes", 0);
	}

	public bool HasSeen(string id)
	{
		return PlayerPrefs.GetInt("seen:" + id, 0) != 0;
	}

	public void DidSee(string id)
	{
		PlayerPrefs.SetInt("seen:" + id, 1);
		PlayerPrefs.Save();
	}

	public void IncreaseTimesRateButtonHasBeenShown()
	{
		rateUsShownNumberOfTimes++;
		PlayerPrefs.SetInt("rateUsShownNumberOfTimes", rateUsShownNumberOfTimes);
		PlayerPrefs.Save();
	}

	public void CheckThisVersionAsRated()
	{
		versionRated = currentVersion;
		PlayerPrefs.SetInt("versionRated", versionRated);
		PlayerPrefs.Save();
	}
}
