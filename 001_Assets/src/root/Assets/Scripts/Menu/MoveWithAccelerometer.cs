using UnityEngine;

public class MoveWithAccelerometer : MonoBehaviour
{
	private Vector3 originalLocalPosition;

	private void Start()
	{
		originalLocalPosition = base.transform.localPosition;
	}

	private void Update()
	{
		Vector3 vector = Input.acceleration * -10f;
		vector.z = 0f;
		base.transform.localPosition = originalLocalPosition + vector;
	}
}
