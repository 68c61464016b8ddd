using UnityEngine;

/// @brief	The player's bike as the native physics reports it: 48 particles, x then y each, in height-map
///			units: the wheel rims (0-15 rear, 16-31 front), the hubs, the frame (34-39), the rider's limbs
///			(40-45), torso (46) and head (47).
public class BikePhysics {
	public const int rearHub = 32;
	public const int frontHub = 33;

	public float[] positions = new float[48 * 2];

	public Vector2 GetParticle(int index) {
		return new Vector2(positions[2 * index], positions[2 * index + 1]);
	}
}
