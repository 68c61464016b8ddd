/*
 * Loads the achievement definitions from a JSON resource into a dictionary keyed by id, restores
 * the saved progress and registers with the Synchronizer. Progress has three parts: each
 * achievement's unlocked flag, a free-form variable store, and the map of persisting variables to
 * their merge operator. AsDictionary and FromDictionary convert all three to and from plain
 * dictionaries, and Merge folds a server copy into the local state.
 */
using System;
using System.Collections.Generic;
using Drasania.Net;
using UnityEngine;

/// <summary>
/// The player's achievements (defined by the resource "Achievements") and the counters and flags they are based
/// on. Saved encrypted under Paths.DocumentsPath and synchronized with the TurboNet cloud as "achievements":
/// unlocked achievements add up, persisting variables combine with their merge operator, others stay on the device.
/// </summary>
public class AchievementSystem : SynchronizedSingleton<AchievementSystem>, Synchronizable
{
	Dictionary<string, Achievements.Achievement> achievements = new Dictionary<string, Achievements.Achievement>();

	MutableDictionary variables = new MutableDictionary();

	Dictionary<string, Achievements.MergeOperator> persisting = new Dictionary<string, Achievements.MergeOperator>();

	protected override void Init()
	{
		DontDestroyOnLoad(gameObject);
		// The resource must hold an "achievements" array. Each entry needs an id and a
		// description, and its optional "requirements" are objects naming another achievement.
		var definitions = (MutableDictionary.Array)MutableDictionary.DeserializeJSON(Resources.Load<TextAsset>("Achievements").text)["achievements"];
		for (int i = 0; i < definitions.Count; i++)
		{
			var achievement = new Achievements.Achievement();
			achievement.id = (string)definitions[i]["id"];
			achievement.description = (string)definitions[i]["description"];
			foreach (object requirement in definitions[i]["requirements"].WithDefault(new List<object>()))
			{
				var required = new Achievements.UnlockedAchievementRequirement();
				required.achievementId = (string)new MutableDictionary((Dictionary<string, object>)requirement)["achievement"];
				achievement.requirements.Add(required);
			}
			// A later definition with the same id replaces the earlier one.
			achievements[achievement.id] = achievement;
		}
		LoadEncrypted("achievements");
		MonoSingleton<Synchronizer>.instance.AddSynchronizeable(this);
	}

	/// <summary>The achievement of that id, or null when there is none.</summary>
	public Achievements.Achievement GetAchievement(string id)
	{
		Achievements.Achievement achievement;
		achievements.TryGetValue(id, out achievement);
		return achievement;
	}

	/// <summary>Unlocks the achievements whose requirements are all met now.</summary>
	public void UnlockFulfilled()
	{
		foreach (Achievements.Achievement achievement in achievements.Values)
		{
			// Achievements without requirements are never unlocked here. Unlock calls back into
			// this method, so unlocks cascade: unlocking A unlocks B, which requires A, and then
			// C, which requires B.
			if (!achievement.unlocked && achievement.requirements.Count > 0 && achievement.requirements.TrueForAll(r => r.isFulfilled))
			{
				achievement.Unlock(Achievements.DisplayMode.None);
			}
		}
	}

	public T GetVariable<T>(string key, T defaultValue)
	{
		return variables[key].WithDefault(defaultValue);
	}

	public void SetVariable<T>(string key, T value)
	{
		// Setting a value does not make it persisting; only keys passed to
		// MarkVariableAsPersisting take part in Merge.
		variables.hashtable[key] = value;
	}

	/// <summary>The variable is synchronized from now on, combined with the server's by mergeOperator.</summary>
	public void MarkVariableAsPersisting(string key, Achievements.MergeOperator mergeOperator)
	{
		persisting[key] = mergeOperator;
	}

	protected override string saveFilePath
	{
		get { return GetProgressFilePath("achievements.msm2"); }
	}

	#region Synchronizable
	public string identifier
	{
		get { return "achievements"; }
	}

	public bool isPublic
	{
		get { return false; }
	}

	public Dictionary<string, object> AsDictionary()
	{
		var unlocked = new List<object>();
		foreach (Achievements.Achievement achievement in achievements.Values)
		{
			if (achievement.unlocked)
			{
				unlocked.Add(achievement.id);
			}
		}
		var operators = new Dictionary<string, object>();
		foreach (KeyValuePair<string, Achievements.MergeOperator> pair in persisting)
		{
			// Operators are stored by name and parsed back with Enum.Parse in FromDictionary and
			// Merge.
			operators[pair.Key] = pair.Value.ToString();
		}
		var dict = new Dictionary<string, object>();
		dict["unlocked"] = unlocked;
		// Copied, so later SetVariable calls do not change the dictionary that was handed out.
		dict["variables"] = new Dictionary<string, object>(variables.hashtable);
		dict["persisting"] = operators;
		return dict;
	}

	public void FromDictionary(Dictionary<string, object> dictionary)
	{
		var mdict = new MutableDictionary(dictionary);
		var unlocked = mdict["unlocked"].WithDefault(new List<object>());
		foreach (Achievements.Achievement achievement in achievements.Values)
		{
			// Replaces every flag: an id missing from the list locks its achievement again, and
			// listed ids with no definition are ignored.
			achievement.unlocked = unlocked.Contains(achievement.id);
		}
		variables = new MutableDictionary(new Dictionary<string, object>(mdict["variables"].WithDefault(new Dictionary<string, object>())));
		// Rebuilt from scratch here, whereas Merge adds the server's operators to the local ones.
		persisting = new Dictionary<string, Achievements.MergeOperator>();
		foreach (KeyValuePair<string, object> pair in mdict["persisting"].WithDefault(new Dictionary<string, object>()))
		{
			persisting[pair.Key] = (Achievements.MergeOperator)Enum.Parse(typeof(Achievements.MergeOperator), (string)pair.Value);
		}
	}

	/// <summary>
	/// Unlocked achievements add up and persisting variables take the combined value; true when the local copy
	/// holds an unlock or a value the server's lacks.
	/// </summary>
	public bool Merge(Dictionary<string, object> server)
	{
		var mdict = new MutableDictionary(server);
		bool localHasMore = false;
		var serverUnlocked = mdict["unlocked"].WithDefault(new List<object>());
		foreach (Achievements.Achievement achievement in achievements.Values)
		{
			// For example, with A and B unlocked locally and only A on the server, B sets
			// localHasMore and the local copy keeps both.
			localHasMore |= achievement.unlocked && !serverUnlocked.Contains(achievement.id);
			achievement.unlocked |= serverUnlocked.Contains(achievement.id);
		}
		var serverVariables = new MutableDictionary(mdict["variables"].WithDefault(new Dictionary<string, object>()));
		foreach (KeyValuePair<string, object> pair in mdict["persisting"].WithDefault(new Dictionary<string, object>()))
		{
			// The server's operators are added first, so a variable that persists only on the
			// server is merged as well.
			persisting[pair.Key] = (Achievements.MergeOperator)Enum.Parse(typeof(Achievements.MergeOperator), (string)pair.Value);
		}
		foreach (KeyValuePair<string, Achievements.MergeOperator> pair in persisting)
		{
			if (!serverVariables.HasKey(pair.Key))
			{
				// A persisting variable the server lacks counts as more only if the local copy has
				// it.
				localHasMore |= variables.HasKey(pair.Key);
				continue;
			}
			object remote = serverVariables.hashtable[pair.Key];
			// Values compare as doubles and the larger one wins. For example, local 7 and server
			// 12 gives 12, while local 12 and server 7 keeps 12 and sets localHasMore.
			if (!variables.HasKey(pair.Key) || Convert.ToDouble(remote) > Convert.ToDouble(variables.hashtable[pair.Key]))
			{
				variables.hashtable[pair.Key] = remote;
			}
			else
			{
				localHasMore |= Convert.ToDouble(variables.hashtable[pair.Key]) > Convert.ToDouble(remote);
			}
		}
		return localHasMore;
	}
	#endregion
}
