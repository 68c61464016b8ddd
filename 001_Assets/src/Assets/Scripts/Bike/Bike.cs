/// @brief	Facts about the bikes the game has.
public static class Bike {
	/// @brief	The bike a new player rides.
	public static int defaultClass {
		get { return 0; }
	}
}
