/*
 * Offsets the object from its starting local position against device tilt, ten units per unit of
 * acceleration, with z ignored.
 */
using UnityEngine;

public class MoveWithAccelerometer : MonoBehaviour
{
	private Vector3 originalLocalPosition;

	private void Start()
	{
		originalLocalPosition = transform.localPosition;
	}

	private void Update()
	{
		// For example, acceleration x of 0.2 moves the object 2 units left.
		Vector3 offset = Input.acceleration * -10f;
		offset.z = 0f;
		transform.localPosition = originalLocalPosition + offset;
	}
}
