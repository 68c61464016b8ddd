using System.IO;
using UnityEngine;

/// <summary>
/// A race track: its ground as a height map, laid out in laps from the start to the finish line; the native
/// physics runs the bikes on it (MadSkillsPhysics.AddTrack). Column i of the height map stands at
/// x = i * scale.x of the track, its ground at heightData[i] * scale.y.
/// </summary>
public class Track : MonoBehaviour
{
	/// <summary>The track in the native physics.</summary>
	public System.IntPtr physicsPtr;

	public HeightMap hmap;

	/// <summary>Size of one height-map cell in track units.</summary>
	public Vector3 scale = Vector3.one;

	/// <summary>Depth of the lane the bikes ride in.</summary>
	public float driveAreaWidth;

	public float startLapPosition;
	public float lapLength;
	/// <summary>Ground between the end of a lap and the start of the next.</summary>
	public float lapPadding;
	public int numLaps;
	public float finishLinePosition;
	/// <summary>The career ace's time on this track, seconds.</summary>
	public float aceTime;
	/// <summary>The career's standard opponent's time on this track (slower than the ace's), seconds.</summary>
	public float standardAiTime;

	/// <summary>
	/// Reads the track's data from its zip: "track.json" holds the height map ("heights" in rows, "ysize") and
	/// the layout ("scale", "driveAreaWidth", "startLapPosition", "lapLength", "lapPadding", "numLaps",
	/// "finishLinePosition", in track units), the ace's time ("aceTime") and the standard opponent's ("standardAiTime").
	/// </summary>
	public void Load(Stream zip)
	{
		var json = new MemoryStream();
		ZipUtil.UnpackFile("track.json", zip, json);
		json.Seek(0, SeekOrigin.Begin);
		var data = new MutableDictionary(json);
		var heights = (MutableDictionary.Array)data["heights"];
		hmap = new HeightMap { xsize = heights.Count, ysize = (int)data["ysize"], heightData = new int[heights.Count] };
		for (int i = 0; i < heights.Count; i++)
		{
			hmap.heightData[i] = (int)heights[i];
		}
		var s = (MutableDictionary.Array)data["scale"];
		scale = new Vector3((float)s[0], (float)s[1], (float)s[2]);
		driveAreaWidth = (float)data["driveAreaWidth"];
		startLapPosition = (float)data["startLapPosition"];
		lapLength = (float)data["lapLength"];
		lapPadding = (float)data["lapPadding"];
		numLaps = (int)data["numLaps"];
		finishLinePosition = (float)data["finishLinePosition"];
		aceTime = (float)data["aceTime"];
		standardAiTime = (float)data["standardAiTime"];
	}

	/// <summary>Length of the whole ground, from its first column to its last.</summary>
	public float actualLength
	{
		get { return (hmap.xsize - 1) * scale.x; }
	}

	/// <summary>The column at x (the first or last past the ends).</summary>
	public int GetColumn(float x)
	{
		return Mathf.Clamp(Mathf.FloorToInt(x / scale.x), 0, hmap.xsize - 1);
	}

	/// <summary>Ground height of a column (the first or last past the ends).</summary>
	public float GetHeightAt(int index)
	{
		return hmap.heightData[Mathf.Clamp(index, 0, hmap.xsize - 1)] * scale.y;
	}

	public void GetPointAt(int index, out Vector2 point)
	{
		point = new Vector2(index * scale.x, GetHeightAt(index));
	}

	/// <summary>Ground height at x, on the straight line between the columns around it.</summary>
	public float GetInterpolatedHeightAt(float x)
	{
		int index = GetColumn(x);
		return Mathf.Lerp(GetHeightAt(index), GetHeightAt(index + 1), x / scale.x - index);
	}

	/// <summary>The ground's line at x, its normal pointing up out of the ground.</summary>
	public Plane2 GetPlaneAt(float x)
	{
		int index = Mathf.Clamp(Mathf.FloorToInt(x / scale.x), 0, hmap.xsize - 2);
		Vector2 a, b;
		GetPointAt(index, out a);
		GetPointAt(index + 1, out b);
		Vector2 along = (b - a) / (b - a).magnitude;
		return new Plane2(new Vector2(-along.y, along.x), a);
	}
}
