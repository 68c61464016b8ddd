/// <summary>
/// The player's race controls: the buttons mapped to Brake and Accelerate (Drasania.Input); with the auto
/// throttle of the options the bike throttles whenever it does not brake.
/// </summary>
public class GameControls
{
	readonly ControlState current = new ControlState();

	/// <summary>The controls as they are now.</summary>
	public ControlState state
	{
		get
		{
			current.brake = Drasania.Input.GetButton("Brake");
			current.throttle = !current.brake && (Config.instance.useAutoThrottle || Drasania.Input.GetButton("Accelerate"));
			return current;
		}
	}
}
