using UnityEngine;

/// <summary>
/// The player's race controls: the buttons mapped to Brake, Accelerate and UseRocket (Drasania.Input) and the lean
/// of the Horizontal and Vertical axes; with the auto throttle of the options the bike throttles whenever it does
/// not brake.
/// </summary>
public class GameControls
{
	const float leanDeadzone = 0.2f;

	readonly ControlState current = new ControlState();

	/// <summary>The controls as they are now.</summary>
	public ControlState state
	{
		get
		{
			current.brake = Drasania.Input.GetButton("Brake");
			current.throttle = !current.brake && (Config.instance.useAutoThrottle || Drasania.Input.GetButton("Accelerate"));
			current.lean = new Vector2(Drasania.Input.GetAxis("Horizontal", leanDeadzone), Drasania.Input.GetAxis("Vertical", leanDeadzone));
			current.rocket = Drasania.Input.GetButton("UseRocket");
			return current;
		}
	}
}
