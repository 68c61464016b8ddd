using UnityEngine;

/// @brief	The bike the player rides in a race.
public class PlayerBike : MonoBehaviour {
	public int bikeClass;
}
