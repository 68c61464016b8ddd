using UnityEngine;

/// <summary>The race's rules: what the settings read of it (the race sets these).</summary>
public class LogicSystem : MonoSingleton<LogicSystem>
{
	public bool isRaceClockRunning;
}
