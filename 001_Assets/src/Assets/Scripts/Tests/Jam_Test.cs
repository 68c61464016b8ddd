using System;
using System.IO;
using Drasania.Net;
using SharpUnit;
using UnityEngine;

public class Jam_Test : GameTestCase
{
	/// <summary>With the server stand-in started, the game started and a user logged in, Jam opens this week's round.</summary>
	User OpenJamMain()
	{
		StartServer();
		Game.Start();
		Frames(5);
		User user = LogIn("g1");
		GameObject.Find("MenuSystem/MainMenu").GetComponent<MainMenu>().OnClickJam();
		FramesUntil(() => GameObject.Find("MenuSystem/JamMain") != null);
		return user;
	}

	[UnitTest]
	public void TestJamButtonWearsTheCachedEvent()
	{
		// An event kept from an earlier session, with its atlas.
		string events = Paths.Combine(Paths.DocumentsPath, "Events");
		// A cached current event whose atlas file already sits under the event's id, so the button
		// can wear it right at start.
		JSON.SaveToFile(Paths.Combine(events, "current.json"), JSON.DeserializeString("{\"result\":\"SUCCESS\",\"event\":{\"id\":\"e1\",\"files\":{\"atlas\":\"http://127.0.0.1/atlas.png\"}}}"));
		Directory.CreateDirectory(Paths.Combine(events, "e1"));
		File.WriteAllBytes(Paths.Combine(events, "e1", "atlas"), new byte[0]);
		Game.Start();
		Frames(5);
		Transform mainMenu = GameObject.Find("MenuSystem/MainMenu").transform;
		Assert.Equal("main_menu_jam_button_up_v2", mainMenu.Find("jamButton").GetComponent<UIButton>().normalSprite);
		Assert.False(mainMenu.Find("jamLabel").gameObject.activeSelf);
	}

	[UnitTest]
	public void TestJamOpensTheCachedRound()
	{
		Game.Start();
		Frames(5);
		MonoSingleton<TurboNet>.instance.ConnectUser(new User("u1", "secret", "rider", "Rider", new GooglePlayCredentials("g1", "Rider")));
		// A round (open for a day more) kept from an earlier session; connecting again loads it.
		long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
		JSON.SaveToFile(Paths.Combine(MonoSingleton<TurboNet>.instance.jamManager.userCacheDirectory, "jamround-current.json"), JSON.DeserializeString(
			"{\"round\":{\"id\":\"r7\",\"boardId\":\"jam7\",\"roundNumber\":7,\"startTime\":" + (now - 1000) + ",\"endTime\":" + (now + 100000000) +
			",\"levels\":[]}}"));
		// Connecting the same user again is what loads the cached round.
		MonoSingleton<TurboNet>.instance.ConnectUser(MonoSingleton<TurboNet>.instance.user);
		GameObject.Find("MenuSystem/MainMenu").GetComponent<MainMenu>().OnClickJam();
		Frames(5);
		// The title is the round number followed by the VIP_JAM text, so round 7 reads "7" plus
		// that text.
		Assert.Equal("7" + Language.Get("VIP_JAM"), GameObject.Find("MenuSystem/JamMain/title").GetComponent<UILabel>().text);
	}

	// Jam opens this week's round with its levels; previous week opens the last round.
	[UnitTest]
	public void TestJamOpensTheServedRoundAndThePreviousWeek()
	{
		OpenJamMain();
		JamRound round = MonoSingleton<TurboNet>.instance.jamManager.cachedJamRound.Get();
		Assert.Equal(round.roundNumber + Language.Get("VIP_JAM"), GameObject.Find("MenuSystem/JamMain/title").GetComponent<UILabel>().text);
		Assert.Equal(3, GameObject.Find("MenuSystem/JamMain/leftBlock").GetComponentsInChildren<JamMainLevelButton>().Length);
		GameObject.Find("MenuSystem/JamMain").SendMessage("OnClickPreviousWeek", (MenuButton.ClickEvent)null);
		// Last week's round comes from the server, so the test waits for the title to show the
		// number one lower.
		FramesUntil(() => GameObject.Find("MenuSystem/JamMain/title").GetComponent<UILabel>().text == round.roundNumber - 1 + Language.Get("VIP_JAM"));
		Assert.Equal(round.roundNumber - 1 + Language.Get("VIP_JAM"), GameObject.Find("MenuSystem/JamMain/title").GetComponent<UILabel>().text);
	}

	// The first place on last week's round moves a new player up from the lowest division.
	[UnitTest]
	public void TestWinningARoundMovesUpADivision()
	{
		User user = OpenJamMain();
		JamManager jam = MonoSingleton<TurboNet>.instance.jamManager;
		bool sent = false;
		// A second handler with the same user's credentials posts a score straight to the first
		// level's board, without racing.
		var requests = new TNRequestHandler("madskillsmotocross2", Game.version, "android", "0.6", user.userId, user.password);
		requests.SendRequest("sethighscore", new System.Collections.Generic.Dictionary<string, object> {
			{ "boardId", new[] { jam.cachedJamRound.Get().levels[0].boardId.id } }, { "score", 61000 }, { "blobless", true } }, (data, success, status) => sent = success);
		FramesUntil(() => { requests.Poll(); return sent; });
		// Moving the round start back by one round length makes the scored round last week's.
		// Marking the cache out of date makes the game fetch again.
		server.jamStart -= server.jamRoundLength;
		jam.cachedJamRound.MarkOutOfDate();
		FramesUntil(() => GameObject.Find("PopupSystem/JamDivisionUpdate") != null);
		Assert.Equal("You've qualified for Division #1", GameObject.Find("PopupSystem/JamDivisionUpdate/descriptionLabel").GetComponent<UILabel>().text);
	}

	// A raced level keeps its time, and a level raced after it keeps its own, slower or not.
	[UnitTest]
	public void TestEachLevelKeepsItsTime()
	{
		OpenJamMain();
		JamRound round = MonoSingleton<TurboNet>.instance.jamManager.cachedJamRound.Get();
		Config.instance.useAutoThrottle = false;
		Drasania.Input.ConfigureControls(Config.JoystickType.Unknown);
		foreach (JamRound.Level level in new[] { round.levels[0], round.levels[1] })
		{
			// The level's track is copied from the bundled tracks to where the level expects it,
			// so nothing is downloaded.
			Directory.CreateDirectory(Path.GetDirectoryName(level.filename));
			File.Copy(Paths.Combine(Paths.AppContentDataPath, "Tracks", Path.GetFileName(level.trackUrl)), level.filename, true);
			GameSystem.StartLevel(GameSystem.GameMode.Jam, level.CreateTrackDescriptor());
			Frames(3);
			EngineHost.SetButton("Joystick Button 0", true);
			// Throttle is held for at most 2000 frames, until the level finishes.
			for (int i = 0; i < 2000 && !MonoSingleton<LogicSystem>.instance.levelFinished; i++)
				EngineHost.RunFrame();
			EngineHost.SetButton("Joystick Button 0", false);
			// Waits for this level's upload before racing the next one, so the two uploads do not
			// overlap.
			FramesUntil(() => MonoSingleton<TurboNet>.instance.leaderboardManager.lastUploadedBoardId == level.boardId.id);
		}
		Assert.True(round.levels[0].GetScore() > 0);
		Assert.True(round.levels[1].GetScore() > 0);
	}

	// The leaderboard of a round of several levels is the round's combined board.
	[UnitTest]
	public void TestJamLeaderboardIsCombined()
	{
		OpenJamMain();
		GameObject.Find("MenuSystem/JamMain").SendMessage("OnClickLeaderboard");
		Frames(5);
		Assert.Equal(LeaderboardPanel.Type.JamCombined, GameObject.Find("MenuSystem/TrackLeaderboard").GetComponentInChildren<LeaderboardPanel>().type);
		// A row whose picture is loading shows the spinner, not the picture.
		LeaderboardItem row = GameObject.Find("MenuSystem/TrackLeaderboard").GetComponentInChildren<LeaderboardItem>();
		// A null picture stands for one that is still loading.
		row.SetPicture(null);
		Frames(2);
		Assert.False(row.picture.activeSelf);
	}

	// With an event set up on the server, Jam first shows the event's intro with its texts.
	[UnitTest]
	public void TestJamShowsTheEventIntro()
	{
		StartServer();
		server.jamEvent = Path.Combine(Paths.DocumentsPath, "event.json");
		// The data folder may not exist yet when the event file is written.
		Directory.CreateDirectory(Paths.DocumentsPath);
		File.WriteAllText(server.jamEvent, "{\"id\":\"cup\",\"texts\":{\"jam_event_intro_enter_email_text\":\"Enter your email\"}}");
		Game.Start();
		// The event must be known before login and the Jam tap, so that the intro comes first.
		FramesUntil(() => MonoSingleton<TurboNet>.instance.eventManager.hasCurrentEvent);
		LogIn("g1");
		GameObject.Find("MenuSystem/MainMenu").GetComponent<MainMenu>().OnClickJam();
		FramesUntil(() => GameObject.Find("MenuSystem/JamEventIntro") != null);
		Assert.Equal("Enter your email", GameObject.Find("MenuSystem/JamEventIntro/description").GetComponent<UILabel>().text);
	}

	// An event that changes while Jam is open is applied again: Jam's logo opens the new event's link.
	[UnitTest]
	public void TestChangedEventIsAppliedAgain()
	{
		StartServer();
		server.jamEvent = Path.Combine(Paths.DocumentsPath, "event.json");
		Directory.CreateDirectory(Paths.DocumentsPath);
		// An empty atlas that the event names by file name.
		File.WriteAllBytes(Path.Combine(Paths.DocumentsPath, "atlas.png"), new byte[0]);
		File.WriteAllText(server.jamEvent, "{\"id\":\"cup1\",\"texts\":{\"jam_url\":\"http://cup1.example\"},\"files\":{\"atlas\":\"atlas.png\"}}");
		Game.Start();
		FramesUntil(() => MonoSingleton<TurboNet>.instance.eventManager.hasCurrentEvent);
		LogIn("g1");
		GameObject.Find("MenuSystem/MainMenu").GetComponent<MainMenu>().OnClickJam();
		FramesUntil(() => GameObject.Find("MenuSystem/JamEventIntro") != null);
		GameObject.Find("MenuSystem/JamEventIntro").SendMessage("OnClickSkip");
		FramesUntil(() => GameObject.Find("MenuSystem/JamMain") != null);
		File.WriteAllText(server.jamEvent, "{\"id\":\"cup2\",\"texts\":{\"jam_url\":\"http://cup2.example\"},\"files\":{\"atlas\":\"atlas.png\"}}");
		// Forces a fetch now instead of waiting for the cache to expire.
		MonoSingleton<TurboNet>.instance.eventManager.cachedCurrentEvent.MarkOutOfDate();
		FramesUntil(() => MonoSingleton<TurboNet>.instance.eventManager.cachedCurrentEvent.Get().id == "cup2");
		// Two frames let JamMain apply the new event.
		Frames(2);
		UICamera.Notify(GameObject.Find("MenuSystem/JamMain/eventNode").GetComponentInChildren<UIButton>().gameObject, "OnClick", null);
		// The most recently opened URL is the one the logo opened.
		Assert.Equal("http://cup2.example", Application.openedURLs[Application.openedURLs.Count - 1]);
	}

	[UnitTest]
	public void TestJamWithoutRoundCannotOpen()
	{
		// The server stand-in refuses the round to a user it does not know.
		StartServer();
		Game.Start();
		Frames(5);
		MonoSingleton<TurboNet>.instance.ConnectUser(new User("u1", "secret", "rider", "Rider", new GooglePlayCredentials("g1", "Rider")));
		GameObject.Find("MenuSystem/MainMenu").GetComponent<MainMenu>().OnClickJam();
		// Up to 100 tries of 50 ms, about 5 s, waiting for the failure popup.
		for (int i = 0; i < 100 && GameObject.Find("PopupSystem/MessagePopup") == null; i++)
		{
			System.Threading.Thread.Sleep(50);
			Frames(1);
		}
		Assert.Equal(Language.Get("OPEN_JAME_FAILED"), GameObject.Find("PopupSystem/MessagePopup/messageLabel").GetComponent<UILabel>().text);
	}
}
