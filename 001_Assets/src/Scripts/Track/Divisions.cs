using System;
using System.Collections.Generic;

/// <summary>
/// The divisions of the career, read from the game's content (Divisions/divisions.json lists their description
/// files), and the rules that unlock them: a division opens when the one before is completed, a track when the
/// track before it is completed, a bonus track when the three tracks before it are aced.
/// </summary>
public class Divisions
{
	static Divisions m_instance;

	public static Divisions instance
	{
		get { return m_instance ?? (m_instance = new Divisions()); }
	}

	public List<DivisionDescriptor> divisions = new List<DivisionDescriptor>();

	public DivisionDescriptor currentDivision { get; set; }

	Divisions()
	{
		string folder = Paths.Combine(Paths.AppContentDataPath, "Divisions");
		var list = (MutableDictionary.Array)new MutableDictionary(Paths.Combine(folder, "divisions.json"))["divisions"];
		for (int i = 0; i < list.Count; i++)
		{
			var division = new DivisionDescriptor((string)list[i], i);
			division.LoadFromDictionary(new MutableDictionary(Paths.Combine(folder, division.filename + ".json")));
			division.LoadProgress();
			divisions.Add(division);
		}
		CheckDivisionUnlocked(null, false, false, false, false);
		currentDivision = divisions[0];
	}

	public int NumDivisions
	{
		get { return divisions.Count; }
	}

	public int NumTracks
	{
		get
		{
			int count = 0;
			foreach (var division in divisions)
			{
				count += division.tracks.Count;
			}
			return count;
		}
	}

	public void CountCompletedTracks(out int completed, out int aced)
	{
		completed = 0;
		aced = 0;
		foreach (var division in divisions)
		{
			int divisionCompleted, divisionAced;
			division.CountCompletedTracks(out divisionCompleted, out divisionAced);
			completed += divisionCompleted;
			aced += divisionAced;
		}
	}

	/// <summary>
	/// Unlocks the divisions and tracks the player's progress opens (all of them, or only the given division's).
	/// onDivisionUnlocked hears of each division that opens now; the flags open everything of their kind,
	/// and relock first locks again what is only unlocked so that the rules decide afresh.
	/// </summary>
	public void CheckDivisionUnlocked(Action<DivisionDescriptor> onDivisionUnlocked, bool unlockAllDivisions, bool unlockAllTracks, bool unlockAllBonusTracks, bool relock, DivisionDescriptor division = null)
	{
		for (int d = 0; d < divisions.Count; d++)
		{
			var current = divisions[d];
			if (division != null && current != division)
			{
				continue;
			}
			bool wasUnlocked = current.unlocked;
			current.unlocked = d == 0 || unlockAllDivisions || IsCompleted(divisions[d - 1]);
			if (current.unlocked && !wasUnlocked && onDivisionUnlocked != null)
			{
				onDivisionUnlocked(current);
			}

			var tracks = current.tracks;
			for (int t = 0; t < tracks.Count; t++)
			{
				var track = tracks[t];
				if (relock && track.status == TrackDescriptor.Status.Unlocked)
				{
					track.status = TrackDescriptor.Status.Locked;
				}
				if (track.status != TrackDescriptor.Status.Locked || !current.unlocked)
				{
					continue;
				}
				bool open;
				if (track.bonusTrack)
				{
					open = unlockAllBonusTracks || t >= 3 && tracks[t - 1].aced && tracks[t - 2].aced && tracks[t - 3].aced;
				}
				else
				{
					open = unlockAllTracks || PreviousCareerTrackCompleted(tracks, t);
				}
				if (open)
				{
					track.status = TrackDescriptor.Status.Unlocked;
				}
			}
		}
	}

	static bool PreviousCareerTrackCompleted(List<TrackDescriptor> tracks, int index)
	{
		for (int t = index - 1; t >= 0; t--)
		{
			if (!tracks[t].bonusTrack)
			{
				return tracks[t].completed;
			}
		}
		return true;
	}

	static bool IsCompleted(DivisionDescriptor division)
	{
		foreach (var track in division.tracks)
		{
			if (!track.bonusTrack && !track.completed)
			{
				return false;
			}
		}
		return true;
	}
}
