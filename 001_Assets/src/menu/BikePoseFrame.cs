using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Where every part of a bike and its rider is in one frame: x, y and angle (degrees, in z) per part, wheels included.
/// </summary>
public class BikePoseFrame
{
	public Dictionary<BikePart, Vector3> parts = new Dictionary<BikePart, Vector3>();

	public BikeWheel rearWheel = new BikeWheel();

	public BikeWheel frontWheel = new BikeWheel();
}
