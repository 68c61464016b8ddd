/// Multiplies the experience a challenge gives by factor.
public class XPBoost : Effect {
	public readonly float factor;
	
	/// <summary>
	/// A factor of 1.5 makes 100 experience into 150.
	/// </summary>
	public XPBoost(float factor) {
		this.factor = factor;
	}
}
