/*
 * Describes one track: where its data file lives, its laps, version, board and the player's
 * progress on it. Division tracks are built from a description dictionary, jam tracks from a level
 * or a stream with no division, and copies from another descriptor. File paths, whether data is
 * present, and the choice between bundled and downloaded content all follow from the filename and
 * the isDownloadableTrack flag.
 */
using System.IO;
using UnityEngine;
using static Drasania.Net.JamRound;

public class TrackDescriptor
{
	/// <summary>
	/// Order matters: the unlocked, completed and aced checks use &gt;=, so an aced track also
	/// counts as completed and unlocked.
	/// </summary>
	public enum Status
	{  
		Locked,
		Unlocked,
		Completed,
		Aced
	}

	public string filename;	//< Track package filename without extension (e.g. 'mountain-track-1')
	public string environment;//< Track theme name (e.g. 'mountain', 'desert', 'snow')
	public string name;		//< Display name
	public int trackNumber;	//< Index in the containing division or animate index for jam tracks
	public byte version;	//< Updated each time the level data is rebaked
	public int laps;		//< Number of laps in the track
	public bool bonusTrack;
	public bool allowRockets = true;
	public string levelId;
	public Stream stream;
	public Status status;
	public BoardId boardId;
	public Level jamLevel;

	public bool unlocked { get { return status >= Status.Unlocked; }}
	public bool completed { get { return status >= Status.Completed; }}
	public bool aced { get { return status >= Status.Aced; }}

	//DivisionDescriptor containing this track. Null if it's a jam track.
	public DivisionDescriptor division { get; private set; }
	public bool isJamTrack { get { return division == null; } }
	/// <summary>
	/// For a jam track the filename itself is tested as a path; for a division track the zip chosen
	/// by dataPath is tested.
	/// </summary>
	public bool hasTrackData { get { return isJamTrack ? File.Exists(filename) : File.Exists(dataPath); } }
	public bool isDownloadableTrack { get; set; }

	protected TrackDescriptor()
	{
	}
	/// <summary>
	/// Copies identity, progress and division; levelId, stream and jamLevel are not copied.
	/// </summary>
	public TrackDescriptor(TrackDescriptor original)
	{
		filename = original.filename;
		environment = original.environment;
		name = original.name;
		trackNumber = original.trackNumber;
		version = original.version;
		laps = original.laps;
		bonusTrack = original.bonusTrack;
		allowRockets = original.allowRockets;

		status = original.status;
		boardId = original.boardId;

		isDownloadableTrack = original.isDownloadableTrack;
		division = original.division;
	}

	public TrackDescriptor(string filename, MutableDictionary trackDesc, int trackNumber, DivisionDescriptor division)
	{
		this.trackNumber = trackNumber;
		this.division = division;
		this.filename = filename;

		// environment defaults to mountain and laps to 0, while version and name are cast with no
		// default; the board id falls back to filename-version, e.g. mountain-track-1-3.
		environment = trackDesc["environment"].WithDefault("mountain");
		version = (byte)trackDesc["version"];
		boardId = new BoardId(trackDesc["boardId"].WithDefault(filename + "-" + version));
		name = (string)trackDesc["name"];
		laps = trackDesc["laps"].WithDefault(0);
		// Counts as downloadable if a downloaded zip exists or no bundled zip ships with the app,
		// so a downloaded copy takes precedence over the bundled one.
		isDownloadableTrack = File.Exists(pathRemoteContent) || !File.Exists(pathLocalContent);
	}

	public TrackDescriptor(Drasania.Net.JamRound.Level level, string filename, int laps, string name, BoardId boardId, string environment)
	{
		this.filename = filename;
		this.environment = environment;
		version = 0; // Jam Tracks do not have an offline cache right now
		// A null level gives track number 0, so ToTrackNumberName returns track1.
		trackNumber = level == null ? 0 : level.index;
		this.boardId = boardId;
		this.name = name;
		this.laps = laps;

		jamLevel = level;
	}

	/// <summary>
	/// Sets no filename and no division, so this track counts as a jam track.
	/// </summary>
	public TrackDescriptor(string levelId, Stream stream, string name, string environment, int laps)
	{
		this.levelId = levelId;
		this.stream = stream;
		this.environment = environment;
		this.name = name;
		this.laps = laps;
	}


	public string pathLocalContent 
	{ 
		get { return Paths.Combine(Paths.AppContentDataPath, "Tracks", filename + ".zip"); } 
	}
	public string pathRemoteContent 
	{ 
		get { return Paths.Combine(Paths.DownloadedTracksPath, filename + ".zip"); } 
	}
	public string dataPath       
	{ 
		get { return isDownloadableTrack ? pathRemoteContent : pathLocalContent; }
	}

	/// <summary>
	/// Scans the division's tracks after this one's index and returns the first unlocked one, or
	/// null if none follows; it needs a division.
	/// </summary>
	public TrackDescriptor GetNextUnlockedTrackInDivision()
	{
		for (int i = trackNumber + 1; i < division.tracks.Count; i++)
		{
			if (division.tracks[i].unlocked)
				return division.tracks[i];
		}
		
		return null;
	}

	public string ToTrackNumberName()
	{
		if (isJamTrack)
		{
			// Jam tracks are named from a one-based number, so index 2 gives track3.
			return "track" + (trackNumber + 1);
		}
		else
		{
			return filename;
		}
	}

	public static TrackDescriptor GetRandomFactoryInstalledTrackDescriptor(int? seed = null)
	{
		// Get random track, but use it for the same multiplayer race.
		int s = seed ?? new System.Random().Next();
		// Maps the seed to 0..35 and then to three divisions of 12 tracks each: seed 50 gives i =
		// 14, so division 1, track 2. The same seed picks the same track for every racer.
		int i = Mathf.Abs(s) % 36;
		
		int d = i / 12;
		int t = i % 12;
		
		TrackDescriptor td = new TrackDescriptor(Divisions.instance.divisions[d].tracks[t]);
		// Works on a copy, so turning off rockets leaves the division's own descriptor unchanged.
		td.allowRockets = false;
		
		return td;
	}
}
