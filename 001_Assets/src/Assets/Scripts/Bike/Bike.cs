/// @brief	Facts about the bikes the game has.
public static class Bike {
	/// @brief	Number of bike classes (bike #1 to #7).
	public const int numClasses = 7;

	/// @brief	The bike a new player rides.
	public static int defaultClass {
		get { return 0; }
	}
}
