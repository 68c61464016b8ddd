using SharpUnit;
using UnityEngine;

public class GameStart_Test : TestCase
{
	public override void SetUp()
	{
		EngineHost.Reset();
	}

	public override void TearDown()
	{
		EngineHost.Reset();
	}

	[UnitTest]
	public void TestStartOpensMainMenu()
	{
		Game.Start();
		for (int i = 0; i < 5; i++)
		{
			EngineHost.RunFrame();
		}
		Assert.Equal(Scenes.menuScene, Application.loadedLevelName);
		Assert.Equal(1, MonoSingleton<MenuSystem>.instance.Count);
		Assert.NotNull(GameObject.Find("MenuSystem/MainMenu"));
	}
}
