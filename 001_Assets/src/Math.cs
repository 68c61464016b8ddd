/// @brief	The game's own maths helpers (System.Math is named in full where it is meant).
public static class Math {
	/// @brief	Position of item @a index of @a count items @a spacing apart, centred on 0.
	public static float CenteredList(int index, int count, float spacing) {
		return (index - (count - 1) * 0.5f) * spacing;
	}
}
