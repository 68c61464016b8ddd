/// @brief	The game's own maths helpers (System.Math is named in full where it is meant).
public static class Math {
	/// @brief	Position of item @a index of @a count items @a spacing apart, centred on 0.
	public static float CenteredList(int index, int count, float spacing) {
		return (index - (count - 1) * 0.5f) * spacing;
	}

	/// @brief	Rotation about z that turns the x axis to @a direction.
	public static UnityEngine.Quaternion ToRotation(UnityEngine.Vector2 direction) {
		return UnityEngine.Quaternion.Euler(0f, 0f, UnityEngine.Mathf.Atan2(direction.y, direction.x) * UnityEngine.Mathf.Rad2Deg);
	}
}
