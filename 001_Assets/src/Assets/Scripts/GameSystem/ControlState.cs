using UnityEngine;

/// <summary>The player's race controls at one moment.</summary>
public class ControlState
{
	public bool throttle;
	public bool brake;
	/// <summary>The rider's lean: x forward (+) or back (-), y up or down, each -1 to 1.</summary>
	public Vector2 lean;
	public bool rocket;
}
