/// Adds time (seconds) to the time budget of a challenge.
public class PvPTimeBoost : Effect {
	public readonly float time;
	
	/// <summary>
	/// The time is in seconds and fixed once made.
	/// </summary>
	public PvPTimeBoost(float time) {
		this.time = time;
	}
}
