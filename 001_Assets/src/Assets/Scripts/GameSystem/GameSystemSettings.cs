/// <summary>How a race is set up beyond its mode and track.</summary>
public class GameSystemSettings
{
	/// <summary>The opponent is the player's own earlier run.</summary>
	public bool isPlayingAgainstMyself;
}
