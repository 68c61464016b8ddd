using UnityEngine;

/// <summary>The game's sounds: the menu scene mutes the race's sounds (the race's sound players read the switch).</summary>
public class GameSoundManager : MonoSingleton<GameSoundManager>
{
	public bool muteRaceSounds;
}
