using UnityEngine;

/// @brief	An opponent's bike in a race, driven by a replay.
public class ReplayBike : MonoBehaviour {
	public Replay replay;
}
