/*
 * Holds the player's public profile (name, nation, social IDs, follow counts, bike skin and class)
 * and moves it between memory, a save file and the server. GetMe lazily creates one shared
 * instance for the local player, loads it from disk and registers it with the synchronizer;
 * DestroyMe unregisters it. Profile fields are nested under a "version1" key. Any other top-level
 * keys are kept in unknownData and written back unchanged. Merge keeps local fields when SyncUtil
 * judges the local copy newer, and otherwise overwrites them from the server.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Drasania.Net;

public class PublicProfile : Profile, Synchronizable {
	private BikeSkin m_bikeSkin = null;
	public BikeSkin bikeSkin {
		get {
			// Creates a default skin lazily so callers never get null. FromDictionary clears it
			// when the stored data has no skin.
			if (m_bikeSkin == null) {
				Debug.Log("Public profile has no skin. Creating default skin.");
				m_bikeSkin = new BikeSkin(0, 0);
				m_bikeSkin.numberPlateText = string.Empty;
			}
			return m_bikeSkin;
		}
		set {
			m_bikeSkin = value;
		}
	}
	
	public int following = 0;
	public int followers = 0;
	public BikeSound.RiderVoice voice = BikeSound.RiderVoice.Male;
	
	int m_bikeClass;
	DateTime modificationDate = DateTime.MinValue;
	Dictionary<string, object> unknownData = new Dictionary<string, object>();
	public int bikeClass {
		get { return m_bikeClass; }
		// The skin parts are re-applied only when the class actually changes.
		set { if (m_bikeClass != value) { m_bikeClass = value; RefreshSkin(); }}
	}
	
	public void RefreshSkin() {
		bikeSkin.ChangeParts(m_bikeClass, "bike");
	}
	
	static PublicProfile myself = null; // Assigned in GetMe().
	
	public static PublicProfile GetMe() {
		if (myself == null) {
			myself = new PublicProfile();
			myself.name = Language.Get("Yourself");
			// Load runs after the localized name is set, so a stored name replaces it while a null
			// stored name keeps it.
			myself.Load();
			MonoSingleton<Synchronizer>.instance.AddSynchronizeable(myself);
		}
		return myself;
	}
	
	public static void DestroyMe() {
		if (myself != null) {
			MonoSingleton<Synchronizer>.instance.RemoveSynchronizeable(myself);
			myself = null;
		}
	}
	
	public Profile ToProfile() {
		return new Profile(this);
	}
	
	public void CopyFromUser(User user) {
		if (user == null) {
			return;
		}
		FacebookCredentials fbCredentials = user.GetCredentials<FacebookCredentials>();
		TwitterCredentials twCredentials = user.GetCredentials<TwitterCredentials>();
		
		userId = user.userId;
		name = user.username;
		facebookId = fbCredentials == null? null : fbCredentials.facebookId;
		twitterId = twCredentials == null? null : twCredentials.twitterId;
		twitterHandle = twCredentials == null? null : twCredentials.twitterHandle;
	}
	
	public void UpdateModificationDateAndSave() {
		// Merge compares this stamp against the server's modification date.
		modificationDate = TimeUtil.serverTimeIfAvailable;
		Save();
	}
	
	public static string GetSaveDirectoryPath() {
		return Path.Combine(Paths.DocumentsPath, "Progress");
	}
	
	public static string GetSaveFilePath() {
		// The debug setting selects plain JSON; otherwise the file is encrypted through ZipUtil.
		// Load and Save branch on the same setting, so a file is read back in the format it was
		// written.
		if (DebugSettings.instance.useRawUserFiles) {
			return Path.Combine(GetSaveDirectoryPath(), "public_profile.json");
		} else {
			return Path.Combine(GetSaveDirectoryPath(), "public_profile.msm2");
		}
	}
	
	void Load() {
		// Resetting first means a missing or unreadable file leaves no stale date. Load failures
		// are logged, not thrown.
		modificationDate = DateTime.MinValue;
		try {
			string path = GetSaveFilePath();
			if (File.Exists(path)) {
				MutableDictionary mdict;
				if (DebugSettings.instance.useRawUserFiles) {
					mdict = new MutableDictionary(path);
				} else {
					mdict = new MutableDictionary(ZipUtil.LoadJSONEncrypted(path));
				}
				FromDictionary(mdict.hashtable);
			}
		} catch (Exception e) {
			Debug.LogError("Failed to load player profile.");
			Debug.LogException(e);
		}
	}
	
	public string identifier {
		get {
			return "public-profile";
		}
	}
	public bool isPublic {
		get { return true; }
	}

	// Synchronizable
	public Dictionary<string, object> AsDictionary() {
		Dictionary<string, object> dict = new Dictionary<string, object>();
		dict["userId"] = userId;
		dict["name"] = name;
		// Region is written only together with a nation, which matches FromDictionary reading a
		// region only when the nation resolves.
		if (nation != null) {
			dict["nation"] = nation.id;
			if (region != null) {
				dict["region"] = region.id;
			}
		}
		dict["following"] = following;
		dict["followers"] = followers;
		
		dict["twitterId"] = twitterId;
		dict["twitterHandle"] = twitterHandle;
		dict["facebookId"] = facebookId;
		
		dict["division"] = division;
		
		dict["skin"] = bikeSkin.ToDictionary();
		dict["bike class"] = m_bikeClass;
		
		// Stored as ticks and rebuilt with new DateTime(ticks) when read back.
		dict["modification date"] = modificationDate.Ticks;
		
		Dictionary<string, object> dictToReturn = new Dictionary<string, object>();
		dictToReturn["version1"] = dict;
		// Unknown keys sit beside version1. FromDictionary never puts version1 itself into
		// unknownData, so it cannot overwrite the fresh data here.
		foreach (KeyValuePair<string, object> pair in unknownData) {
			dictToReturn[pair.Key] = pair.Value;
		}
		return dictToReturn;
	}
	
	public void FromDictionary(Dictionary<string, object> dictionary) {
		foreach (KeyValuePair<string, object> pair in dictionary) {
			
			if (pair.Key == "version1") {
				MutableDictionary mdict = new MutableDictionary((Dictionary<string, object>)pair.Value);
				
				userId = (string)mdict["userId"];
				name = (string)mdict["name"] ?? name;
				nation = Nation.GetNation((string)mdict["nation"]);
				if (nation != null) {
					region = nation.GetRegion((string)mdict["region"]);
				}
				following = (int)mdict["following"];
				followers = (int)mdict["followers"];
				
				twitterId = (string)mdict["twitterId"];
				twitterHandle = (string)mdict["twitterHandle"];
				facebookId = (string)mdict["facebookId"];
				
				division = (int)mdict["division"];
				
				// Class and skin are reset before the optional keys are read. Data lacking them
				// therefore gets Bike.defaultClass and a lazily created default skin.
				m_bikeClass = Bike.defaultClass;
				m_bikeSkin = null;
				
				if (mdict.HasKey("bike class")) {
					m_bikeClass = (int)mdict["bike class"];
				}
				
				if (mdict.HasKey("skin")) {
					m_bikeSkin = new BikeSkin((MutableDictionary)mdict["skin"]);
				}

				// Without a stored date, modificationDate keeps whatever value it already had.
				if (mdict.HasKey("modification date")) {
					long ticks = (long)mdict["modification date"];
					modificationDate = new DateTime(ticks);
				}
			} else {
				unknownData[pair.Key] = pair.Value;
			}
		}
	}
	
	public void Save() {
		if (DebugSettings.instance.useRawUserFiles) {
			new MutableDictionary(AsDictionary()).SaveToFile(GetSaveFilePath());
		} else {
			ZipUtil.SaveJSONEncrypted(AsDictionary(), GetSaveFilePath());
		}
	}
	
	/**
	 * Merge with given server data, prevailing local data.
	 */
	public bool Merge(Dictionary<string, object> server) {
		bool madeChanges = false;
		
		Dictionary<string, object> serverData = server.GetRequiredValue<Dictionary<string, object>>("version1");
		MutableDictionary serverMDict = new MutableDictionary(serverData);
		// With the MaxValue fallback, a server record that has no date is dated as late as
		// possible.
		long serverTicks = serverMDict["modification date"].WithDefault(DateTime.MaxValue.Ticks);
		DateTime serverModificationDate = new DateTime(serverTicks);
		
		// When local wins, local fields stay and only the server's extra keys are copied, and true
		// is returned only if the two dates differ. Otherwise FromDictionary overwrites local
		// fields and false is returned.
		if (SyncUtil.IsLocalNewerThanServer(this.modificationDate, serverModificationDate)) {
			if (this.modificationDate != serverModificationDate) {
				madeChanges = true;
			}
			foreach (KeyValuePair<string, object> pair in server) {
				if (pair.Key == "version1") {
					continue;
				}
				unknownData[pair.Key] = pair.Value;
			}
		} else {
			FromDictionary(server);
		}
		
		return madeChanges;
	}
	
	public void Wipe() {
		if (File.Exists(GetSaveFilePath())) {
			File.Delete(GetSaveFilePath());
		}
		// With the file gone, Load resets only the date. The fields already in memory keep their
		// values because nothing is read.
		Load();
	}
}
