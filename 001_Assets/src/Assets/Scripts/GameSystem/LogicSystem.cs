using UnityEngine;

/// <summary>The race's rules: the clock and the finish (the race sets these; GameSystem clears them on a restart).</summary>
public class LogicSystem : MonoSingleton<LogicSystem>
{
	public bool isRaceClockRunning;

	public bool levelFinished;

	/// <summary>The player's finish time in seconds, once finished.</summary>
	public float? playerTime;

	/// <summary>The time that wins the race, once known.</summary>
	public float? winTime;
}
