using System;
using System.Globalization;
using System.IO;
using UnityEngine;

/// <summary>
/// A still pose of a bike with its rider, read from a pose file (e.g. StreamingAssets/Menus/PitsBikePose.data).
/// The file is text: one part a line, "PartName x y angle" (angle in degrees); '#' starts a comment.
/// </summary>
public class BikePose
{
	public BikePoseFrame frame = new BikePoseFrame();

	public void ReadFromFile(string path)
	{
		frame = new BikePoseFrame();
		foreach (string rawLine in File.ReadAllLines(path))
		{
			string line = rawLine.Split('#')[0].Trim();
			if (line.Length == 0)
				continue;

			string[] fields = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
			var part = (BikePart)Enum.Parse(typeof(BikePart), fields[0]);
			frame.parts[part] = new Vector3(
				float.Parse(fields[1], CultureInfo.InvariantCulture),
				float.Parse(fields[2], CultureInfo.InvariantCulture),
				float.Parse(fields[3], CultureInfo.InvariantCulture));
		}
	}

	/// <summary>
	/// Moves the pose so that the point between the wheels is at x and the lower wheel's centre at height drop.
	/// </summary>
	public void CenterBikeAt(float x, float drop)
	{
		Vector3 rear = frame.parts[BikePart.RearWheel];
		Vector3 front = frame.parts[BikePart.FrontWheel];
		float dx = x - (rear.x + front.x) / 2;
		float dy = drop - Mathf.Min(rear.y, front.y);

		foreach (BikePart part in new System.Collections.Generic.List<BikePart>(frame.parts.Keys))
		{
			Vector3 p = frame.parts[part];
			frame.parts[part] = new Vector3(p.x + dx, p.y + dy, p.z);
		}
	}
}
