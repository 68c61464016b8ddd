using UnityEngine;

/// <summary>The race scene's game: what the menus and settings read of it (the race sets these).</summary>
public class GameSystem : MonoSingleton<GameSystem>
{
	public bool isPaused;
}
