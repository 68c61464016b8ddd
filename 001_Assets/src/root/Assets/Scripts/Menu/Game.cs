using UnityEngine;

/// <summary>The game itself: its version, its store id, and its start.</summary>
public static class Game
{
	public static string version
	{
		get { return "1.3.0"; }
	}

	public static string storeId
	{
		get { return "com.drasania.madskillsmotocross2"; }
	}

	/// <summary>What the first scene runs: the menu scene comes up with the main menu on top; gamepads are looked for.</summary>
	public static void Start()
	{
		Config.instance.CheckForJoysticks(MonoSingleton<TurboNet>.instance);
		SceneLoader.Load(Scenes.menuScene, delegate
		{
			MonoSingleton<MenuSystem>.instance.Push("MainMenu");
		});
	}
}
