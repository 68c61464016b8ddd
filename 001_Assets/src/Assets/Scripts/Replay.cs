/// @brief	A recorded run on a track.
public class Replay {
	/// @brief	The time the recorded rider finished in, seconds.
	public float opponentFinishTime;
}
