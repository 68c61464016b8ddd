using UnityEngine;

/// <summary>
/// The race's controls on screen: throttle and brake on one side, lean on the other. Throttle and brake are on the
/// left unless the controls are inverted (Config.invertControls).
/// </summary>
public class HUD : MonoBehaviour
{
	[SerializeField]
	private Transform throttleControls;

	[SerializeField]
	private Transform leanControls;

	private void Start()
	{
		InvertControls(Config.instance.invertControls);
	}

	public void InvertControls(bool invert)
	{
		PlaceOnSide(throttleControls, invert ? 1f : -1f);
		PlaceOnSide(leanControls, invert ? -1f : 1f);
	}

	private static void PlaceOnSide(Transform controls, float side)
	{
		Vector3 position = controls.localPosition;
		position.x = side * Mathf.Abs(position.x);
		controls.localPosition = position;
	}
}
