using UnityEngine;

/// @brief	The sounds of a bike and its rider.
public class BikeSound : MonoBehaviour {
	public enum RiderVoice {
		Male,
		Female,
	}
}
