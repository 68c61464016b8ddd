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

	/// <summary>
	/// What the first scene runs: the game listens for Swrve's in-app messages, the menu scene comes up with the
	/// main menu on top, then the game listens for a match the Gumbler app opened it with and the Swrve session starts;
	/// gamepads are looked for.
	/// </summary>
	public static void Start()
	{
		Config.instance.CheckForJoysticks(MonoSingleton<TurboNet>.instance);
		AnalyticsMessageListener messageListener = new AnalyticsMessageListener();
		SwrveComponent.SDK.GlobalMessageListener = messageListener;
		SwrveComponent.SDK.GlobalCustomButtonListener = new AnalyticsMessageButtonListener(messageListener);
		SceneLoader.Load(Scenes.menuScene, delegate
		{
			MonoSingleton<MenuSystem>.instance.Push("MainMenu");
			MonoSingleton<GumblerHelper>.EnsureExistance();
			SwrveComponent.SDK.SessionStart();
		});
	}
}
