using System.Collections.Generic;
using SharpUnit;
using UnityEngine;

// Picking a career track starts its race: the menus are kept aside and the race scene loads with the track.
public class StartLevel_Test : GameTestCase
{
	public override void SetUp()
	{
		// Each test starts and ends with a reset engine host, so no scene or menus carry over.
		EngineHost.Reset();
	}

	public override void TearDown()
	{
		EngineHost.Reset();
	}

	[UnitTest]
	public void TestPickingTrackStartsRace()
	{
		Divisions.instance.currentDivision = Divisions.instance.divisions[0];
		GameMode.chosenMode = GameSystem.GameMode.Career;
		MenuSystem menus = MonoSingleton<MenuSystem>.instance;
		menus.Push(menus.CreateMenu<TrackSelect>());
		Frames(3);
		GameObject.Find("MenuSystem/TrackSelect").SendMessage("OnClickTrack", new MenuButton.ClickEvent(new List<string> { "0" }));
		Frames(3);
		Assert.Equal(Scenes.raceScene, Application.loadedLevelName);
		Assert.Equal(Divisions.instance.divisions[0].tracks[0], MonoSingleton<GameSystem>.instance.currentTrackDescriptor);
		// The one stashed menu is the track list, kept aside while the race scene runs.
		Assert.Equal(1, MonoSingleton<MenuSystem>.instance.GetStashedMenus().Count);
	}
}
