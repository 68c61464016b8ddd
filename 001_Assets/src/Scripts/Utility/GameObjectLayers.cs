/// <summary>The layers of the game's objects (the cameras draw by layer).</summary>
public static class GameObjectLayers
{
	public const int Menu = 8;
}
