using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A division of the career: its tracks, in order, read from its description, and the player's progress on them.
/// </summary>
public class DivisionDescriptor
{
	public string filename;	//< Description filename without extension (e.g. 'division1')
	public int divisionNumber;
	public bool unlocked;
	public List<TrackDescriptor> tracks = new List<TrackDescriptor>();

	public DivisionDescriptor(string filename, int divisionNumber)
	{
		this.filename = filename;
		this.divisionNumber = divisionNumber;
	}

	/// <summary>Reads the tracks of the description: {"tracks": {filename: {name, version, laps, environment, bonus}}}.</summary>
	public void LoadFromDictionary(MutableDictionary dictionary)
	{
		tracks = new List<TrackDescriptor>();
		var trackList = (MutableDictionary)dictionary["tracks"];
		foreach (var entry in trackList.hashtable)
		{
			var trackDesc = new MutableDictionary((Dictionary<string, object>)entry.Value);
			var track = new TrackDescriptor(entry.Key, trackDesc, tracks.Count, this);
			track.bonusTrack = trackDesc["bonus"].WithDefault(false);
			tracks.Add(track);
		}
	}

	/// <summary>Reads which tracks the player has completed or aced; the others are locked until the next check.</summary>
	public void LoadProgress()
	{
		foreach (var track in tracks)
		{
			track.status = (TrackDescriptor.Status)PlayerPrefs.GetInt(GetProgressKey(track), (int)TrackDescriptor.Status.Locked);
		}
	}

	/// <summary>Keeps the track's status (completed or aced) as the player's progress.</summary>
	public void SaveProgress(TrackDescriptor track)
	{
		PlayerPrefs.SetInt(GetProgressKey(track), (int)track.status);
		PlayerPrefs.Save();
	}

	public void CountCompletedTracks(out int completed, out int aced)
	{
		completed = 0;
		aced = 0;
		foreach (var track in tracks)
		{
			if (track.completed)
			{
				completed++;
			}
			if (track.aced)
			{
				aced++;
			}
		}
	}

	static string GetProgressKey(TrackDescriptor track)
	{
		return "track:" + track.filename;
	}
}
