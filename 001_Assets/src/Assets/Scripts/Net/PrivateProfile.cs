using System;
using System.Collections.Generic;
using Drasania.Net;

/// <summary>
/// What the player has seen and done that is not shown to others: tutorials seen, the rate-us prompt, the one-time
/// login rewards, equipped prizes and the event sign-up. Saved encrypted under Paths.DocumentsPath and synchronized
/// with the TurboNet cloud as "private-profile" (the newer copy wins).
/// </summary>
public class PrivateProfile : SynchronizedSingleton<PrivateProfile>, Synchronizable
{
	/// <summary>The game version this build counts as rated when the player rates it (1.3.0).</summary>
	public const int currentVersion = 16973824;

	public int versionRated;

	public int rateUsShownNumberOfTimes;

	public bool gotFacebookRockets;

	public bool gotTwitterRockets;

	public bool gotGameCenterRockets;

	public bool gotGooglePlayRockets;

	public bool hasRedbullHelmetEquipped;

	public bool hasGoldenFrameEquipped;

	public string lastOptedEvent;

	public string eventEmail;

	/// <summary>
	/// Ids of what the player has seen. A repeated id is kept once, but DidSee still stamps the
	/// date and saves.
	/// </summary>
	HashSet<string> seen = new HashSet<string>();

	/// <summary>
	/// Ticks 0. This is the same value FromDictionary and Merge use when the date key is absent.
	/// </summary>
	DateTime modificationDate = DateTime.MinValue;

	protected override void Init()
	{
		DontDestroyOnLoad(gameObject);
		// The saved copy is loaded before the profile is registered with the Synchronizer, so a
		// merge compares the saved modification date and not the default one.
		LoadEncrypted("the private profile");
		MonoSingleton<Synchronizer>.instance.AddSynchronizeable(this);
	}

	public bool HasSeen(string id)
	{
		return seen.Contains(id);
	}

	public void DidSee(string id)
	{
		seen.Add(id);
		UpdateModificationDateAndSave();
	}

	public void IncreaseTimesRateButtonHasBeenShown()
	{
		rateUsShownNumberOfTimes++;
		UpdateModificationDateAndSave();
	}

	public void CheckThisVersionAsRated()
	{
		versionRated = currentVersion;
		UpdateModificationDateAndSave();
	}

	public void UpdateModificationDateAndSave()
	{
		// Uses server time when it is available, because this date is compared with the server
		// copy's date in Merge.
		modificationDate = TimeUtil.serverTimeIfAvailable;
		Save();
	}

	protected override string saveFilePath
	{
		get { return GetProgressFilePath("private_profile.msm2"); }
	}

	#region Synchronizable
	public string identifier
	{
		get { return "private-profile"; }
	}

	public bool isPublic
	{
		get { return false; }
	}

	public Dictionary<string, object> AsDictionary()
	{
		var dict = new Dictionary<string, object>();
		dict["versionRated"] = versionRated;
		dict["rateUsShownNumberOfTimes"] = rateUsShownNumberOfTimes;
		dict["gotFacebookRockets"] = gotFacebookRockets;
		dict["gotTwitterRockets"] = gotTwitterRockets;
		dict["gotGameCenterRockets"] = gotGameCenterRockets;
		dict["gotGooglePlayRockets"] = gotGooglePlayRockets;
		dict["hasRedbullHelmetEquipped"] = hasRedbullHelmetEquipped;
		dict["hasGoldenFrameEquipped"] = hasGoldenFrameEquipped;
		dict["lastOptedEvent"] = lastOptedEvent;
		dict["eventEmail"] = eventEmail;
		// The set is written as a plain list, and FromDictionary reads it back as a list of
		// objects.
		dict["seen"] = new List<object>(seen);
		// Stored as ticks (a long) and read back with a default of 0L.
		dict["modification date"] = modificationDate.Ticks;
		return dict;
	}

	public void FromDictionary(Dictionary<string, object> dictionary)
	{
		var mdict = new MutableDictionary(dictionary);
		versionRated = mdict["versionRated"].WithDefault(0);
		rateUsShownNumberOfTimes = mdict["rateUsShownNumberOfTimes"].WithDefault(0);
		gotFacebookRockets = mdict["gotFacebookRockets"].WithDefault(false);
		gotTwitterRockets = mdict["gotTwitterRockets"].WithDefault(false);
		gotGameCenterRockets = mdict["gotGameCenterRockets"].WithDefault(false);
		gotGooglePlayRockets = mdict["gotGooglePlayRockets"].WithDefault(false);
		hasRedbullHelmetEquipped = mdict["hasRedbullHelmetEquipped"].WithDefault(false);
		hasGoldenFrameEquipped = mdict["hasGoldenFrameEquipped"].WithDefault(false);
		lastOptedEvent = (string)mdict["lastOptedEvent"];
		eventEmail = (string)mdict["eventEmail"];
		// The set is rebuilt from scratch, so ids missing from the given copy are dropped rather
		// than kept.
		seen = new HashSet<string>();
		foreach (object id in mdict["seen"].WithDefault(new List<object>()))
		{
			seen.Add((string)id);
		}
		modificationDate = new DateTime(mdict["modification date"].WithDefault(0L));
	}

	/// <summary>The newer copy wins; true when it is the local one and differs from the server's.</summary>
	public bool Merge(Dictionary<string, object> server)
	{
		// Only the server's date is read to decide. If the server wins, FromDictionary overwrites
		// every local field, unsynchronized changes included.
		DateTime serverModificationDate = new DateTime(new MutableDictionary(server)["modification date"].WithDefault(0L));
		if (SyncUtil.IsLocalNewerThanServer(modificationDate, serverModificationDate))
		{
			return true;
		}
		FromDictionary(server);
		return false;
	}
	#endregion
}
