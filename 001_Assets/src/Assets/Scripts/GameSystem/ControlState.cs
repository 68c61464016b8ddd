/// <summary>The player's race controls at one moment.</summary>
public class ControlState
{
	public bool throttle;
	public bool brake;
}
