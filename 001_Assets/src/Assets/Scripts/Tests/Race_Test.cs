using Array = System.Array;
using Func = System.Func<bool>;
using System.Collections.Generic;
using System.IO;
using Drasania.Net;
using SharpUnit;
using UnityEngine;

// The race: the track's data in the physics, the controls, the clock, crashes and the finish.
public class Race_Test : GameTestCase
{
	/// <summary>
	/// Auto throttle is off, so the bike moves only while a test holds the button. The three frames
	/// let the level start before its GameSystem is read.
	/// </summary>
	GameSystem StartRace(int trackIndex, GameSystem.GameMode mode = GameSystem.GameMode.Career, params OpponentDetails[] opponents)
	{
		Config.instance.useAutoThrottle = false;
		Drasania.Input.ConfigureControls(Config.JoystickType.Unknown);
		GameSystem.StartLevel(mode, Divisions.instance.divisions[0].tracks[trackIndex], null, opponents);
		Frames(3);
		return MonoSingleton<GameSystem>.instance;
	}

	/// <summary>
	/// Holds the throttle for at most 2000 frames. The button is released before the assert, so a
	/// run that never finishes fails here without leaving it held for the next test.
	/// </summary>
	static float RideToFinish()
	{
		LogicSystem logic = MonoSingleton<LogicSystem>.instance;
		EngineHost.SetButton("Joystick Button 0", true);
		for (int i = 0; i < 2000 && !logic.levelFinished; i++)
			EngineHost.RunFrame();
		EngineHost.SetButton("Joystick Button 0", false);
		Assert.True(logic.levelFinished);
		// Reached only once the level has finished, so the player time has a value to read.
		return logic.playerTime.Value;
	}

	static RaceResultVS Result()
	{
		// Sixty frames give the result screen time to appear before it is looked up.
		Frames(60);
		return GameObject.Find("MenuSystem/RaceResultVS").GetComponent<RaceResultVS>();
	}

	static string Label(Component screen, string path)
	{
		return screen.transform.Find(path).GetComponent<UILabel>().text;
	}

	/// <summary>
	/// Runs up to 300 frames, 20 ms apart (about six seconds), so server replies have real time to
	/// arrive. A timeout returns quietly, and the next assertion is what fails.
	/// </summary>
	static void FramesUntil(Func done)
	{
		for (int i = 0; i < 300 && !done(); i++)
		{
			System.Threading.Thread.Sleep(20);
			EngineHost.RunFrame();
		}
	}

	// Time attack: a logged-in player's run goes to the server with its replay; in a time attack that replay
	// is the opponent, and the result is head to head.
	[UnitTest]
	public void TestScoreUploadedThenRacedInTimeAttack()
	{
		StartServer();
		User user = null;
		var login = new IdProviderLogin<GooglePlayCredentials>("login/googleplay", "madskillsmotocross2", Game.version, "android",
			new GooglePlayCredentials("race-test", "Rider"), u => user = u, (status, message) => { });
		// The login is polled every frame until its callback hands over the user.
		FramesUntil(() => { login.Poll(); return user != null; });
		MonoSingleton<TurboNet>.instance.ConnectUser(user);
		StartRace(0);
		float time = RideToFinish();
		TrackDescriptor track = MonoSingleton<GameSystem>.instance.currentTrackDescriptor;
		// Waits for this run's board upload, so the replay downloaded next is this very run.
		FramesUntil(() => MonoSingleton<TurboNet>.instance.leaderboardManager.lastUploadedBoardId == track.boardId.id);

		var downloader = new ReplayDownloader("madskillsmotocross2", Game.version, "android", "0.6", user);
		downloader.DownloadAndPlayReplay(track, track.boardId.id, new Profile { userId = user.userId, name = "Rider" }, new GameSystemSettings(), GameSystem.GameMode.ReplayAttack);
		FramesUntil(() => { downloader.Poll(); return MonoSingleton<GameSystem>.instance.gameMode == GameSystem.GameMode.ReplayAttack; });
		Frames(3);
		Assert.Equal(time, MonoSingleton<GameSystem>.instance.replayBikes[0].replay.opponentFinishTime);
		RideToFinish();
		RaceResultVS result = Result();
		Assert.Equal("Rider", Label(result, "lblTheirName"));
		Assert.Equal(RaceTimeUtil.FormatTime(time, "N/A"), Label(result, "lblTheirTime"));
	}

	// Beating one's own board time, then Restart, races the same run again, though the new best replaced its file.
	[UnitTest]
	public void TestRestartAfterBeatingOwnTime()
	{
		StartServer();
		LogIn("restart-test");
		TrackDescriptor track = Divisions.instance.divisions[0].tracks[0];
		string path = Path.Combine(Paths.DocumentsPath, "mine.replay");
		// A 90-second run saved as the player's own board entry. The score comes from the same
		// time, so file and board agree.
		new Replay { opponentFinishTime = 90f }.Save(path);
		MonoSingleton<TurboNet>.instance.leaderboardManager.AddScore(new[] { track.boardId.id }, new[] { track.name }, path, RaceTimeUtil.TimeToScore(90f).Value);
		StartRace(0);
		// Playing one's own row races against that saved run.
		LeaderboardPanel.WatchOrPlay(null, track, track.boardId.id, new Profile { name = "Rider" }, LeaderboardItem.ItemType.MYSELF, RaceTimeUtil.TimeToScore(90f), new GameSystemSettings());
		Frames(3);
		RideToFinish();
		Result().SendMessage("OnClickRestart");
		Frames(3);
		// A null Bailout exception means the restart raised no error.
		Assert.Null(Bailout.exception);
		Assert.Equal(90f, MonoSingleton<GameSystem>.instance.replayBikes[0].replay.opponentFinishTime);
	}

	// Progress: a career race on a track not yet finished is against the standard opponent's time; slower, it is
	// lost and the track stays unfinished.
	[UnitTest]
	public void TestSlowCareerRaceLosesToStandardOpponent()
	{
		TrackDescriptor track = Divisions.instance.divisions[0].tracks[0];
		track.status = TrackDescriptor.Status.Unlocked;
		GameSystem game = StartRace(0);
		EngineHost.SetButton("Joystick Button 0", true);
		for (int i = 0; i < 6; i++)
		{
			// 1f - i % 2 gives 1, 0, 1, 0, 1, 0. Each full lean lasts 60 frames and costs time, so
			// the run is slower than the standard opponent.
			EngineHost.SetAxis("Horizontal", 1f - i % 2);
			Frames(60);
		}
		RideToFinish();
		RaceResultVS result = Result();
		Assert.Equal("YOU LOST", Label(result, "lblResultText"));
		Assert.Equal(RaceTimeUtil.FormatTime(game.track.standardAiTime, "N/A"), Label(result, "lblTheirTime"));
		Assert.False(track.completed);
	}

	// The country leaderboard achievement: a board row's opponent carries the nation of their public profile, so
	// racing the run of a player of one's own nation unlocks it.
	[UnitTest]
	public void TestBoardRowOfOwnNationUnlocksCountryAchievement()
	{
		StartServer();
		PublicProfile.DestroyMe();
		// The nation is set and synced before the upload, so anna's public profile carries it.
		PublicProfile.GetMe().nation = Nation.GetNation("SE");
		User anna = LogIn("anna");
		bool synced = false;
		MonoSingleton<Synchronizer>.instance.ForceSynchronization(true, () => synced = true, null, new Synchronizable[] { PublicProfile.GetMe() });
		FramesUntil(() => synced);
		StartRace(0);
		RideToFinish();
		TrackDescriptor track = MonoSingleton<GameSystem>.instance.currentTrackDescriptor;
		FramesUntil(() => MonoSingleton<TurboNet>.instance.leaderboardManager.lastUploadedBoardId == track.boardId.id);

		LogIn("bert");
		TrackLeaderboard menu = MonoSingleton<MenuSystem>.instance.CreateMenu<TrackLeaderboard>();
		menu.Init(track, false, true);
		MonoSingleton<MenuSystem>.instance.Push(menu);
		// The row's first entry is anna's user id, so bert races her uploaded run.
		menu.SendMessage("OnClickPlay", new MenuButton.ClickEvent(new List<string> { anna.userId, "", "Anna", "OTHER", "False" }));
		FramesUntil(() => MonoSingleton<GameSystem>.instance.gameMode == GameSystem.GameMode.CAREER_RACE);
		RideToFinish();
		Frames(60);
		Assert.True(MonoSingleton<AchievementSystem>.instance.GetAchievement("race_against_1_country_leaderboard_players").unlocked);
	}

	// Progress: finishing a division's last track opens the next division, whose notice waits under the result.
	[UnitTest]
	public void TestLastTrackUnlocksDivision()
	{
		foreach (TrackDescriptor track in Divisions.instance.divisions[0].tracks)
			track.status = track.bonusTrack ? TrackDescriptor.Status.Locked : TrackDescriptor.Status.Completed;
		Divisions.instance.divisions[0].tracks[10].status = TrackDescriptor.Status.Unlocked;
		Divisions.instance.divisions[1].unlocked = false;
		StartRace(10);
		RideToFinish();
		Result();
		Assert.True(Divisions.instance.divisions[1].unlocked);
		Assert.True(MonoSingleton<MenuSystem>.instance.GetComponentInChildren<UnlockedDivision>(true) != null);
		Assert.True(MonoSingleton<AchievementSystem>.instance.GetAchievement("career_beat_9_tracks").unlocked);
	}

	// A race against several opponents first shows their intro; the result ranks everyone by time.
	[UnitTest]
	public void TestSeveralOpponentsRanked()
	{
		var opponents = new OpponentDetails[2];
		for (int i = 0; i < 2; i++)
		{
			string path = Path.Combine(Paths.DocumentsPath, "rival" + i + ".replay");
			// Finish times of 20 and 100 seconds. A ride of between 10 and 60 seconds ranks
			// between them: Rival0 first, the player second, Rival1 third.
			new Replay { opponentFinishTime = 20f + 80f * i }.Save(path);
			opponents[i] = new OpponentDetails(new Profile { name = "Rival" + i }, path);
		}
		StartRace(0, GameSystem.GameMode.ReplayAttack, opponents);
		// The intro must be closed before the HUD shows and the race runs.
		Object.FindObjectOfType<MultiOpponentIntroPopup>().SendMessage("OnClickOK", new MenuButton.ClickEvent(null));
		Frames(30);
		Assert.True(MonoSingleton<GameSystem>.instance.hud.gameObject.activeSelf);
		RideToFinish();
		RaceResultVsScore[] rows = Result().GetComponentsInChildren<RaceResultVsScore>();
		Assert.Equal(3, rows.Length);
		Assert.Equal("Rival0", Array.Find(rows, row => row.rank.text == "1").name.text);
		Assert.Equal("Rival1", Array.Find(rows, row => row.rank.text == "3").name.text);
	}

	// Progress: a won career race shows its time, completes the track; restarted, the race is against the
	// ace, and beating the ace's time aces the track with the congratulations under the result.
	[UnitTest]
	public void TestCareerResultCompletesThenAces()
	{
		TrackDescriptor track = Divisions.instance.divisions[0].tracks[0];
		track.status = TrackDescriptor.Status.Unlocked;
		StartRace(0);
		float time = RideToFinish();
		RaceResultVS result = Result();
		Assert.Equal(RaceTimeUtil.FormatTime(time, "N/A"), Label(result, "lblYourTime"));
		Assert.Equal("YOU WON", Label(result, "lblResultText"));
		// Completion is stored in PlayerPrefs under "track:" plus the track's file name.
		Assert.Equal((int)TrackDescriptor.Status.Completed, PlayerPrefs.GetInt("track:" + track.filename));
		Assert.True(Divisions.instance.divisions[0].tracks[1].unlocked);

		result.SendMessage("OnClickRestart");
		Frames(3);
		GameSystem game = MonoSingleton<GameSystem>.instance;
		Assert.True(game.isRacingAce);
		Assert.False(MonoSingleton<LogicSystem>.instance.levelFinished);
		RideToFinish();
		result = Result();
		Assert.Equal(RaceTimeUtil.FormatTime(game.track.aceTime, "N/A"), Label(result, "lblTheirTime"));
		Assert.True(track.aced);
		Assert.True(MonoSingleton<MenuSystem>.instance.GetComponentInChildren<AcedCongrats>(true) != null);
	}

	// Back in a race pauses it until its Alert is answered, the clock standing; Restart starts the race again.
	[UnitTest]
	public void TestBackPausesThenRestarts()
	{
		GameSystem game = StartRace(0);
		LogicSystem logic = MonoSingleton<LogicSystem>.instance;
		EngineHost.SetButton("Joystick Button 0", true);
		Frames(30);
		EngineHost.SetButton("Joystick Button 0", false);
		// Escape is down for one frame and up for the next, so it counts as a single press.
		EngineHost.SetKey(KeyCode.Escape, true);
		EngineHost.RunFrame();
		EngineHost.SetKey(KeyCode.Escape, false);
		EngineHost.RunFrame();
		// The clock is read once the pause has taken effect; thirty more frames must leave it
		// unchanged.
		float time = logic.raceTime;
		Frames(30);
		Assert.True(game.isPaused);
		Assert.Equal(time, logic.raceTime);
		GameObject.Find("PopupSystem/MessagePopup/Restart").SendMessage("OnClick");
		Frames(3);
		Assert.False(game.isPaused);
		Assert.Equal(0f, logic.raceTime);
	}

	// Holding the throttle rides the bike along the track's ground to the finish; its time comes from the ride.
	[UnitTest]
	public void TestThrottleRidesToFinish()
	{
		GameSystem game = StartRace(0);
		Frames(30);
		// Without the throttle the clock has not started after 30 frames.
		Assert.False(MonoSingleton<LogicSystem>.instance.isRaceClockRunning);
		float time = RideToFinish();
		Assert.True(game.didPlayerWin);
		Assert.True(game.playerBike.physics.GetParticle(BikePhysics.frontHub).x >= game.track.finishLinePosition);
		Assert.True(time > 10f && time < 60f, "time " + time);

		// A second track must give a different time, so the time comes from the ride and is not a
		// fixed value.
		Object.DestroyImmediate(game.gameObject);
		game = StartRace(1);
		Assert.False(Mathf.Approximately(time, RideToFinish()));
	}

	// Each installed track's data loads, its finish line on its ground after its laps.
	[UnitTest]
	public void TestTrackDataLoads()
	{
		// Only the first three divisions are checked, since division 4's tracks are downloaded.
		foreach (DivisionDescriptor division in Divisions.instance.divisions.GetRange(0, 3))
			foreach (TrackDescriptor descriptor in division.tracks)
			{
				Track track = new GameObject("Track").AddComponent<Track>();
				using (Stream data = File.OpenRead(descriptor.dataPath))
					track.Load(data);
				Assert.Equal(descriptor.laps, track.numLaps);
				// For example, a start lap at 10 with 3 laps of 100 puts the finish at 310 or
				// beyond.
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
		// Forty frames of full lean crash the bike, then ten upright frames let it be put back.
		EngineHost.SetAxis("Horizontal", 1f);
		Frames(40);
		EngineHost.SetAxis("Horizontal", 0f);
		Frames(10);
		Assert.False(game.playerBike.hasCrashed);
		// Standing again: the checked particle is more than half a unit above the rear hub.
		Assert.True(game.playerBike.physics.GetParticle(47).y > game.playerBike.physics.GetParticle(BikePhysics.rearHub).y + 0.5f);
	}

	// The first race asks for the throttle choice and waits for it; the answer shows the HUD.
	[UnitTest]
	public void TestFirstRaceAsksAutoThrottle()
	{
		PlayerPrefs.DeleteKey("useAutoThrottle");
		// Clearing Config's static instance makes the next access build it afresh, reading prefs
		// without the deleted key.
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

	// Division 4's descriptions and tracks download from the server, then its tracks show.
	[UnitTest]
	public void TestDivisionFourDownloads()
	{
		StartServer();
		MenuSystem menus = MonoSingleton<MenuSystem>.instance;
		menus.Push(menus.CreateMenu<DivisionSelect>());
		Frames(3);
		// "3" is the zero-based index, so this is the fourth division, divisions[3].
		GameObject.Find("MenuSystem/DivisionSelect").SendMessage("OnClickDivision", new MenuButton.ClickEvent(new System.Collections.Generic.List<string> { "3" }));
		for (int i = 0; i < 300 && GameObject.Find("MenuSystem/TrackSelect") == null; i++)
		{
			EngineHost.RunFrame();
			System.Threading.Thread.Sleep(5);
		}
		Assert.Equal(Divisions.instance.divisions[3], Divisions.instance.currentDivision);
		Assert.Equal(12, Directory.GetFiles(Paths.DownloadedTracksPath, "cliff-track-*.zip").Length);
		Assert.True(Divisions.instance.divisions[3].tracks[0].hasTrackData);

		// A track that cannot be downloaded (the server is gone) closes the download with the error.
		server.Stop();
		// With the data gone and the server stopped, picking the division again has to download
		// and fail.
		File.Delete(Divisions.instance.divisions[3].tracks[0].dataPath);
		MonoSingleton<MenuSystem>.instance.Pop();
		FramesUntil(() => GameObject.Find("MenuSystem/TrackSelect") == null);
		GameObject.Find("MenuSystem/DivisionSelect").SendMessage("OnClickDivision", new MenuButton.ClickEvent(new System.Collections.Generic.List<string> { "3" }));
		FramesUntil(() => GameObject.Find("PopupSystem/DownloadTrackPopup") == null);
		Assert.Equal(null, GameObject.Find("PopupSystem/DownloadTrackPopup"));
		Assert.Equal(Language.Get("DownloadTrackFail"), GameObject.Find("PopupSystem/MessagePopup/messageLabel").GetComponent<UILabel>().text);
	}

	// A track whose data is broken stops the race on the Bailout screen with the error.
	[UnitTest]
	public void TestBrokenTrackShowsBailout()
	{
		var track = new TrackDescriptor(null, Path.Combine(Paths.DownloadedTracksPath, "jam-broken.zip"), 1, "Broken", new BoardId("jam-broken"), "mountain");
		File.WriteAllText(track.filename, "not a zip");
		GameSystem.StartLevel(GameSystem.GameMode.Jam, track);
		Frames(40);
		Assert.Equal(Scenes.menuScene, Application.loadedLevelName);
		Assert.True(Bailout.exception is InvalidDataException);
		Assert.True(GameObject.Find("MenuSystem/Bailout") != null);
		// Cleared so later tests that expect no Bailout exception are not affected.
		Bailout.exception = null;
	}
}
