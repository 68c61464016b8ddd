/// @brief	The player's bike as the race shows it: whether its rocket burns (the physics says so each step).
public class BikeNode {
	public bool rocketEnabled;
}
