/// <summary>
/// A wheel of a bike in one frame of its motion.
/// </summary>
public class BikeWheel
{
	/// <summary>Angular velocity, radians per second.</summary>
	public float angVel;

	/// <summary>How deep the wheel sinks into the track.</summary>
	public float penetration;

	/// <summary>The hardest hit the wheel took from the track in the last physics step.</summary>
	public float maxStress;
}
