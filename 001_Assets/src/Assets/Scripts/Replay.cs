using System.Collections.Generic;
using System.Globalization;
using System.IO;
using UnityEngine;

/// @brief	A recorded run on a track: where the bike's wheel hubs were at each physics step of the race clock.
///			Its file is text: the finish time, then a line "rearX rearY frontX frontY" a step.
public class Replay {
	/// @brief	The time the recorded rider finished in, seconds.
	public float opponentFinishTime;

	public List<Vector4> frames = new List<Vector4>();

	public static Replay Load(string path) {
		string[] lines = File.ReadAllLines(path);
		var replay = new Replay { opponentFinishTime = float.Parse(lines[0], CultureInfo.InvariantCulture) };
		for (int i = 1; i < lines.Length; i++) {
			string[] n = lines[i].Split(' ');
			replay.frames.Add(new Vector4(Parse(n[0]), Parse(n[1]), Parse(n[2]), Parse(n[3])));
		}
		return replay;
	}

	static float Parse(string number) {
		return float.Parse(number, CultureInfo.InvariantCulture);
	}

	public void Save(string path) {
		Directory.CreateDirectory(Path.GetDirectoryName(path));
		var lines = new List<string> { opponentFinishTime.ToString("R", CultureInfo.InvariantCulture) };
		foreach (Vector4 f in frames) {
			lines.Add(string.Format(CultureInfo.InvariantCulture, "{0} {1} {2} {3}", f.x, f.y, f.z, f.w));
		}
		File.WriteAllLines(path, lines.ToArray());
	}
}
