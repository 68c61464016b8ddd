/// <summary>
/// A wheel of a bike in one frame of its motion.
/// </summary>
public class BikeWheel
{
	/// <summary>Angular velocity, radians per second.</summary>
	public float angVel;
}
