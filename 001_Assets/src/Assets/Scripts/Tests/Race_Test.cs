using System.IO;
using SharpUnit;
using UnityEngine;

// The race: the track's data in the physics, the controls, the clock, crashes and the finish.
public class Race_Test : GameTestCase
{
	GameSystem StartRace(int track)
	{
		Config.instance.useAutoThrottle = false;
		Drasania.Input.ConfigureControls(Config.JoystickType.Unknown);
		GameSystem.StartLevel(GameSystem.GameMode.Career, Divisions.instance.divisions[0].tracks[track]);
		Frames(3);
		return MonoSingleton<GameSystem>.instance;
	}

	static float RideToFinish()
	{
		LogicSystem logic = MonoSingleton<LogicSystem>.instance;
		for (int i = 0; i < 2000 && !logic.levelFinished; i++)
			EngineHost.RunFrame();
		Assert.True(logic.levelFinished);
		return logic.playerTime.Value;
	}

	// Holding the throttle rides the bike along the track's ground to the finish; its time comes from the ride.
	[UnitTest]
	public void TestThrottleRidesToFinish()
	{
		GameSystem game = StartRace(0);
		Frames(30);
		Assert.False(MonoSingleton<LogicSystem>.instance.isRaceClockRunning);
		EngineHost.SetButton("Joystick Button 0", true);
		float time = RideToFinish();
		Assert.True(game.didPlayerWin);
		Assert.True(game.playerBike.physics.GetParticle(BikePhysics.frontHub).x >= game.track.finishLinePosition);
		Assert.True(time > 10f && time < 60f, "time " + time);

		Object.DestroyImmediate(game.gameObject);
		game = StartRace(1);
		Assert.False(Mathf.Approximately(time, RideToFinish()));
	}

	// Each installed track's data loads, its finish line on its ground after its laps.
	[UnitTest]
	public void TestTrackDataLoads()
	{
		foreach (DivisionDescriptor division in Divisions.instance.divisions.GetRange(0, 3))
			foreach (TrackDescriptor descriptor in division.tracks)
			{
				Track track = new GameObject("Track").AddComponent<Track>();
				using (Stream data = File.OpenRead(descriptor.dataPath))
					track.Load(data);
				Assert.Equal(descriptor.laps, track.numLaps);
				Assert.True(track.finishLinePosition >= track.startLapPosition + track.numLaps * track.lapLength);
				Assert.True(track.finishLinePosition < track.actualLength, descriptor.filename);
			}
	}

	// With auto throttle the bike rides without the button.
	[UnitTest]
	public void TestAutoThrottleRides()
	{
		GameSystem game = StartRace(0);
		Config.instance.useAutoThrottle = true;
		Frames(60);
		Assert.True(MonoSingleton<LogicSystem>.instance.isRaceClockRunning);
		Assert.True(game.playerBike.transform.localPosition.x > 5f);
	}

	// A hard lean crashes the bike; it is put back upright where it crashed.
	[UnitTest]
	public void TestCrashPutsBikeBack()
	{
		GameSystem game = StartRace(0);
		EngineHost.SetAxis("Horizontal", 1f);
		Frames(40);
		EngineHost.SetAxis("Horizontal", 0f);
		Frames(10);
		Assert.False(game.playerBike.hasCrashed);
		Assert.True(game.playerBike.physics.GetParticle(47).y > game.playerBike.physics.GetParticle(BikePhysics.rearHub).y + 0.5f);
	}

	// The first race asks for the throttle choice and waits for it; the answer shows the HUD.
	[UnitTest]
	public void TestFirstRaceAsksAutoThrottle()
	{
		PlayerPrefs.DeleteKey("useAutoThrottle");
		typeof(Config).GetField("m_instance", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
		GameSystem.StartLevel(GameSystem.GameMode.Career, Divisions.instance.divisions[0].tracks[0]);
		Frames(3);
		AutoThrottleIntroPopup popup = Object.FindObjectOfType<AutoThrottleIntroPopup>();
		Assert.False(MonoSingleton<GameSystem>.instance.hud.gameObject.activeSelf);
		popup.SendMessage("OnClickOK", new MenuButton.ClickEvent(null));
		Frames(60);
		Assert.True(MonoSingleton<GameSystem>.instance.hud.gameObject.activeSelf);
		Assert.True(MonoSingleton<LogicSystem>.instance.raceTime > 1f);
	}

	// DIV-3, J43, DTP-1: division 4's descriptions and tracks download from the server, then its tracks show.
	[UnitTest]
	public void TestDivisionFourDownloads()
	{
		StartServer();
		MenuSystem menus = MonoSingleton<MenuSystem>.instance;
		menus.Push(menus.CreateMenu<DivisionSelect>());
		Frames(3);
		GameObject.Find("MenuSystem/DivisionSelect").SendMessage("OnClickDivision", new MenuButton.ClickEvent(new System.Collections.Generic.List<string> { "3" }));
		for (int i = 0; i < 300 && GameObject.Find("MenuSystem/TrackSelect") == null; i++)
		{
			EngineHost.RunFrame();
			System.Threading.Thread.Sleep(5);
		}
		Assert.Equal(Divisions.instance.divisions[3], Divisions.instance.currentDivision);
		Assert.Equal(12, Directory.GetFiles(Paths.DownloadedTracksPath, "cliff-track-*.zip").Length);
		Assert.True(Divisions.instance.divisions[3].tracks[0].hasTrackData);
	}

	// J46: a track whose data is broken stops the race on the Bailout screen with the error.
	[UnitTest]
	public void TestBrokenTrackShowsBailout()
	{
		var track = new TrackDescriptor(null, Path.Combine(Paths.DownloadedTracksPath, "jam-broken.zip"), 1, "Broken", null, "mountain");
		File.WriteAllText(track.filename, "not a zip");
		GameSystem.StartLevel(GameSystem.GameMode.Jam, track);
		Frames(40);
		Assert.Equal(Scenes.menuScene, Application.loadedLevelName);
		Assert.True(Bailout.exception is InvalidDataException);
		Assert.True(GameObject.Find("MenuSystem/Bailout") != null);
		Bailout.exception = null;
	}
}
