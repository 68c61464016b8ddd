/// <summary>The names of the game's scenes.</summary>
public static class Scenes
{
	public const string menuScene = "Menu";

	public const string installAssets = "InstallAssets";

	public const string raceScene = "Race";
}
