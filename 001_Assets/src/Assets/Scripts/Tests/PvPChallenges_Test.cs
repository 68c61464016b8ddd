/*
 * Runs player-versus-player challenge flows end to end against the local test server. Users are
 * made through the Google Play login servlet. Server state is set up and read back with raw
 * TNRequestHandler requests, and the game's menus are driven with simulated clicks and
 * SendMessage. Every wait goes through WaitFor, which alternates short sleeps with single frames
 * so replies and transitions can land, and fails the test if the condition still does not hold
 * after 200 tries.
 */
using System;
using System.Collections.Generic;
using Drasania.Net;
using SharpUnit;
using UnityEngine;

public class PvPChallenges_Test : GameTestCase
{
	/// <summary>
	/// Order matters: the engine is reset and the server started before Game.Start, then five
	/// frames run before any test pushes a menu.
	/// </summary>
	public override void SetUp()
	{
		EngineHost.Reset();
		StartServer();
		Game.Start();
		Frames(5);
	}

	[UnitTest]
	public void TestNewChallengeAgainstAFollowedUserIsListed()
	{
		User anna = Login("g1", "Anna"), bert = Login("g2", "Bert");
		// The first user follows the second on the server, so the choose-opponent friend list is
		// expected to hold exactly that one row.
		Request(anna, "setfollowing", new Dictionary<string, object> { { "userIds", new List<object> { bert.userId } } });
		MonoSingleton<TurboNet>.instance.ConnectUser(anna);
		MonoSingleton<MenuSystem>.instance.Push("PvPChallenges");
		Frames(2);
		GameObject menu = GameObject.Find("MenuSystem/PvPChallenges");
		menu.SendMessage("OnClickCreateNewChallenge");
		Transform friends = GameObject.Find("MenuSystem/PVPChooseOpponent/friendList/grid").transform;
		WaitFor(() => friends.childCount == 1);
		UICamera.Notify(friends.GetChild(0).gameObject, "OnClick", null);
		// Back on the challenges, the list is refreshed.
		WaitFor(() => GameObject.Find("MenuSystem/PvPChallenges/scrollView") != null);
		Assert.False(menu.transform.Find("emptyChallengesView").gameObject.activeSelf);
		PvPChallengesItem item = menu.transform.Find("scrollView").GetComponentInChildren<PvPChallengesItem>();
		Assert.True(item.play.gameObject.activeSelf);
		Assert.Equal("Bert", item.play.userName.text);
	}

	// Logged out: the challenges ask for the login; cancelled, they tell the list failed.
	[UnitTest]
	public void TestLoggedOutAsksForLogin()
	{
		MonoSingleton<MenuSystem>.instance.Push("PvPChallenges");
		Frames(3);
		UICamera.Notify(GameObject.Find("PopupSystem/LoginFlowFirst/Buttons/Cancel"), "OnClick", null);
		Frames(3);
		Assert.NotNull(GameObject.Find("MenuSystem/PvPChallenges/connectionFailedBox"));
	}

	// A list scrolled down and then refreshed scrolls on to its last rows again.
	[UnitTest]
	public void TestRefreshedListScrollsOn()
	{
		User anna = Login("g1", "Anna"), bert = Login("g2", "Bert");
		// Fourteen challenges give the list more rows than one screen holds, so scrolling has room
		// to move.
		for (int i = 0; i < 14; i++)
			Request(bert, "createchallenge", new Dictionary<string, object> { { "opponentUserId", anna.userId } });
		GameObject menu = OpenChallenges(anna);
		InfiniteScroll list = menu.GetComponentInChildren<InfiniteScroll>();
		ScrollDown(list);
		// Scrolled two pages down, the list's first index is 4. A refresh with a fifteenth
		// challenge resets it to 0, and scrolling again must reach 4 once more.
		Assert.Equal(4, list.firstIndex);
		Request(bert, "createchallenge", new Dictionary<string, object> { { "opponentUserId", anna.userId } });
		menu.SendMessage("OnClickRefresh");
		WaitFor(() => list.totalNumberOfItems == 15);
		Assert.Equal(0, list.firstIndex);
		ScrollDown(list);
		Assert.Equal(4, list.firstIndex);
	}

	// Scrolls two pages of rows down.
	static void ScrollDown(InfiniteScroll list)
	{
		// Moves the view up by 720 units and leaves a small upward momentum; the one frame that
		// follows lets the list update its rows.
		list.GetComponent<UIScrollView>().MoveRelative(new Vector3(0f, 720f, 0f));
		list.GetComponent<UIScrollView>().currentMomentum = new Vector3(0f, 1f, 0f);
		Frames(1);
	}

	// The row of a lost round shows the wins and losses.
	[UnitTest]
	public void TestRecordShowsWinsAndLosses()
	{
		User anna = Login("g1", "Anna"), bert = Login("g2", "Bert");
		// The reply's challengeId is used for both times: 40.5 for the creator against 50.5 for
		// the second user, so the second user's record reads 0-1.
		string id = (string)Request(anna, "createchallenge", new Dictionary<string, object> { { "opponentUserId", bert.userId } })["challengeId"];
		Request(anna, "playchallenge", new Dictionary<string, object> { { "challengeId", id }, { "time", 40.5 } });
		Request(bert, "playchallenge", new Dictionary<string, object> { { "challengeId", id }, { "time", 50.5 } });
		GameObject menu = OpenChallenges(bert);
		Assert.Equal("Record 0-1", menu.transform.Find("scrollView").GetComponentInChildren<PvPChallengesItem>().play.record.text);
	}

	// After a collected challenge race: the challenge whose round is the player's is offered; a tap races it.
	[UnitTest]
	public void TestTrackSelectRacesTheNextChallenge()
	{
		User anna = Login("g1", "Anna"), bert = Login("g2", "Bert");
		Request(bert, "createchallenge", new Dictionary<string, object> { { "opponentUserId", anna.userId } });
		MonoSingleton<TurboNet>.instance.ConnectUser(anna);
		MonoSingleton<MenuSystem>.instance.Push("PVPTrackSelect");
		// The wait is on the controller holding the one invited challenge; two more frames let the
		// menu build its rows.
		WaitFor(() => MonoSingleton<ChallengeController>.instance.GetChallengeList(Challenge.Status.Invited).Count == 1);
		Frames(2);
		GameObject row = GameObject.Find("MenuSystem/PVPTrackSelect/Track0");
		Assert.True(row.GetComponentInChildren<UILabel>().text.StartsWith("Bert: "));
		UICamera.Notify(row, "OnClick", null);
		WaitFor(() => MonoSingleton<GameSystem>.hasInstance && MonoSingleton<GameSystem>.instance.gameMode == GameSystem.GameMode.Challenge);
	}

	[UnitTest]
	public void TestDeleteChallenge()
	{
		User anna = Login("g1", "Anna"), bert = Login("g2", "Bert");
		Request(bert, "createchallenge", new Dictionary<string, object> { { "opponentUserId", anna.userId } });
		GameObject menu = OpenChallenges(anna);
		Assert.Equal(1, MonoSingleton<ChallengeController>.instance.GetChallengeList(Challenge.Status.Invited).Count);
		// The ClickEvent list carries the row index as a string, so "0" deletes the first
		// challenge; the menu must then close and the server list none.
		menu.SendMessage("OnClickDelete", new MenuButton.ClickEvent(new List<string> { "0" }));
		WaitFor(() => GameObject.Find("MenuSystem/PvPChallenges") == null);
		Assert.Equal(0, ((List<object>)Request(anna, "getchallenges", new Dictionary<string, object>())["challenges"]).Count);
	}

	// A round's first race sends its time and run; the opponent races that run and, slower, loses; Next leads to PVPCollect, then PVPTrackSelect, whose Back returns to the result;
	// there a row races the next challenge's round against its run, and that race's time is sent when it finishes.
	[UnitTest]
	public void TestRoundRacesTheOpponentsRun()
	{
		User anna = Login("g1", "Anna"), bert = Login("g2", "Bert");
		string id = (string)Request(anna, "createchallenge", new Dictionary<string, object> { { "opponentUserId", bert.userId } })["challengeId"];
		string next = (string)Request(anna, "createchallenge", new Dictionary<string, object> { { "opponentUserId", bert.userId } })["challengeId"];
		MonoSingleton<TurboNet>.instance.ConnectUser(anna);
		string run = System.IO.Path.Combine(Paths.DocumentsPath, "anna.replay");
		new Replay { opponentFinishTime = 5f }.Save(run);
		int sent = 0;
		// Both challenges are played with a time of 5 and the same replay bytes; each success
		// callback increments sent, so waiting for 2 means both uploads finished.
		MonoSingleton<TurboNet>.instance.challengeManager.PlayChallenge(id, 5f, System.IO.File.ReadAllBytes(run), () => sent++, null);
		MonoSingleton<TurboNet>.instance.challengeManager.PlayChallenge(next, 5f, System.IO.File.ReadAllBytes(run), () => sent++, null);
		WaitFor(() => sent == 2);
		MonoSingleton<TurboNet>.instance.ConnectUser(bert);
		// Auto throttle lets the second user's race run with no input; the loop below stops at the
		// result screen or after 1500 frames.
		Config.instance.useAutoThrottle = true;
		MonoSingleton<MenuSystem>.instance.Push("PVPTrackSelect");
		WaitFor(() => MonoSingleton<ChallengeController>.instance.GetChallengeList(Challenge.Status.Invited).Count == 2);
		Frames(2);
		UICamera.Notify(GameObject.Find("MenuSystem/PVPTrackSelect/Track0"), "OnClick", null);
		WaitFor(() => MonoSingleton<GameSystem>.instance.opponent != null && MonoSingleton<GameSystem>.instance.isLevelLoaded);
		for (int i = 0; i < 1500 && GameObject.Find("MenuSystem/RaceResultVS") == null; i++)
			Frames(1);
		Assert.Equal(Language.Get("YOULOST"), GameObject.Find("MenuSystem/RaceResultVS/lblResultText").GetComponent<UILabel>().text);
		Assert.Equal("Anna", GameObject.Find("MenuSystem/RaceResultVS/lblTheirName").GetComponent<UILabel>().text);
		WaitFor(() => GameObject.Find("MenuSystem/RaceResultVS/buttonAnimations/Next") != null);
		UICamera.Notify(GameObject.Find("MenuSystem/RaceResultVS/buttonAnimations/Next"), "OnClick", null);
		WaitFor(() => GameObject.Find("MenuSystem/PVPCollect") != null);
		UICamera.Notify(GameObject.Find("MenuSystem/PVPCollect/Buttons/Continue"), "OnClick", null);
		WaitFor(() => GameObject.Find("MenuSystem/PVPTrackSelect") != null && !MonoSingleton<MenuSystem>.instance.IsTransitioning());
		Frames(2);
		UICamera.Notify(GameObject.Find("MenuSystem/PVPTrackSelect/Back/Button"), "OnClick", null);
		WaitFor(() => GameObject.Find("MenuSystem/PVPTrackSelect") == null && GameObject.Find("MenuSystem/RaceResultVS") != null && !MonoSingleton<MenuSystem>.instance.IsTransitioning());
		UICamera.Notify(GameObject.Find("MenuSystem/RaceResultVS/buttonAnimations/Next"), "OnClick", null);
		WaitFor(() => GameObject.Find("MenuSystem/PVPCollect") != null);
		UICamera.Notify(GameObject.Find("MenuSystem/PVPCollect/Buttons/Continue"), "OnClick", null);
		// Its row is there once it listed the challenges anew (Find would make a blank part of the placeholder menu).
		WaitFor(() => GameObject.Find("MenuSystem/PVPTrackSelect") != null && !MonoSingleton<MenuSystem>.instance.IsTransitioning()
			&& Array.Exists(GameObject.Find("MenuSystem/PVPTrackSelect").GetComponentsInChildren<MenuButton>(), button => button.name == "Track0"));
		Frames(2);
		// The current LogicSystem is kept so the wait below can tell when a new race has replaced
		// it.
		LogicSystem firstRace = MonoSingleton<LogicSystem>.instance;
		UICamera.Notify(GameObject.Find("MenuSystem/PVPTrackSelect/Track0"), "OnClick", null);
		// The game runs on at once, while the opponent's run downloads.
		Frames(1);
		WaitFor(() => MonoSingleton<LogicSystem>.weakInstance != firstRace && MonoSingleton<GameSystem>.instance.isLevelLoaded);
		Frames(5);
		// Just after the start, the second challenge (index 1) is still Invited on the server;
		// only the finished race's time turns it Active.
		Assert.Equal("Invited", Status(bert, 1));
		for (int i = 0; i < 1500 && !MonoSingleton<LogicSystem>.instance.levelFinished; i++)
			Frames(1);
		WaitFor(() => Status(bert, 1) == "Active" && GameObject.Find("MenuSystem/RaceResultVS/buttonAnimations/Next") != null && !MonoSingleton<MenuSystem>.instance.IsTransitioning());
		// The result's buttons end their animation.
		Frames(1);
	}

	// A race other than the challenge's (here a career race ridden to the finish) sends no time to the challenge.
	[UnitTest]
	public void TestOtherRaceSendsNoChallengeTime()
	{
		User anna = Login("g1", "Anna"), bert = Login("g2", "Bert");
		Request(anna, "createchallenge", new Dictionary<string, object> { { "opponentUserId", bert.userId } });
		OpenChallenges(anna).SendMessage("OnClickPlay", new MenuButton.ClickEvent(new List<string> { "0" }));
		WaitFor(() => MonoSingleton<GameSystem>.hasInstance && MonoSingleton<GameSystem>.instance.gameMode == GameSystem.GameMode.Challenge);
		Config.instance.useAutoThrottle = true;
		GameSystem.StartLevel(GameSystem.GameMode.Career, Divisions.instance.divisions[0].tracks[0]);
		WaitFor(() => MonoSingleton<GameSystem>.instance.gameMode == GameSystem.GameMode.Career);
		for (int i = 0; i < 1500 && !MonoSingleton<LogicSystem>.instance.levelFinished; i++)
			Frames(1);
		// Twenty sleeps between frames give any upload time to reach the server; the challenge
		// must still read Active afterwards.
		for (int i = 0; i < 20; i++)
		{
			System.Threading.Thread.Sleep(20);
			Frames(1);
		}
		Assert.Equal("Active", Status(anna));
	}

	[UnitTest]
	public void TestCollectReward()
	{
		User anna = Login("g1", "Anna"), bert = Login("g2", "Bert");
		string id = (string)Request(anna, "createchallenge", new Dictionary<string, object> { { "opponentUserId", bert.userId } })["challengeId"];
		Request(anna, "playchallenge", new Dictionary<string, object> { { "challengeId", id }, { "time", 40.5 } });
		Request(bert, "playchallenge", new Dictionary<string, object> { { "challengeId", id }, { "time", 50.5 } });
		GameObject menu = OpenChallenges(anna);
		menu.SendMessage("OnClickPlay", new MenuButton.ClickEvent(new List<string> { "0" }));
		WaitFor(() => GameObject.Find("MenuSystem/PVPCollect") != null);
		IDictionary<string, object> challenge = (IDictionary<string, object>)((List<object>)Request(anna, "getchallenges", new Dictionary<string, object>())["challenges"])[0];
		// The creator won 40.5 against 50.5; once the collect screen opens, the server shows one
		// win and no reward id.
		Assert.Equal(null, challenge["rewardId"]);
		Assert.Equal(1L, challenge["wins"]);
	}

	[UnitTest]
	public void TestChallengeClockWithBoosts()
	{
		PvPChallenge challenge = new PvPChallenge();
		Assert.True(challenge.ApplyItem(new EffectItem(new PvPTimeBoost(60))));
		Assert.True(challenge.ApplyItem(new EffectItem(new XPBoost(2))));
		PvPManager manager = MonoSingleton<PvPManager>.instance;
		manager.challenges.Add(challenge);
		manager.SelectChallenge(challenge);
		challenge.isRaceClockRunning = true;
		Frames(30);
		// With a 60 time boost and a double XP boost applied, 30 running frames must leave 239
		// remaining within 0.01, and the experience boost must be 2.
		Assert.True(Mathf.Abs(challenge.timeRemaining - 239f) < 0.01f);
		Assert.Equal(2f, challenge.experienceBoost);
	}

	// The challenges screen of the user, once loaded.
	GameObject OpenChallenges(User user)
	{
		MonoSingleton<TurboNet>.instance.ConnectUser(user);
		MonoSingleton<MenuSystem>.instance.Push("PvPChallenges");
		GameObject menu = null;
		// The assignment inside the condition keeps the found menu; loading counts as done once
		// loadingChallengesView is inactive.
		WaitFor(() => (menu = GameObject.Find("MenuSystem/PvPChallenges")) != null && !menu.transform.Find("loadingChallengesView").gameObject.activeSelf);
		return menu;
	}

	string Status(User user, int index = 0)
	{
		List<object> challenges = (List<object>)Request(user, "getchallenges", new Dictionary<string, object>())["challenges"];
		// index follows the server's reply order; the default of 0 is the first challenge listed.
		return (string)((IDictionary<string, object>)challenges[index])["status"];
	}

	// A user made on the server by a Google Play login.
	User Login(string playerId, string name)
	{
		IDictionary<string, object> answer = Request(null, "login/googleplay", new Dictionary<string, object> { { "playerId", playerId }, { "name", name } });
		// The reply's userId and password make the User; the name fills both name fields and the
		// Google Play credentials.
		return new User((string)answer["userId"], (string)answer["password"], name, name, new GooglePlayCredentials(playerId, name));
	}

	IDictionary<string, object> Request(User user, string servlet, Dictionary<string, object> data)
	{
		// Each request gets its own handler, sent with the user's id and password, or with none
		// when the user is null.
		TNRequestHandler handler = new TNRequestHandler("madskillsmotocross2", Game.version, "android", "0.6", user == null ? null : user.userId, user == null ? null : user.password);
		IDictionary<string, object> answer = null;
		// Only the reply data is kept, with success and status ignored; a reply with null data
		// never ends the wait, so WaitFor runs to its limit.
		handler.SendRequest(servlet, data, (responseData, success, status) => answer = responseData);
		WaitFor(() => { handler.Poll(); return answer != null; });
		return answer;
	}

	static void WaitFor(Func<bool> condition)
	{
		// Up to 200 tries, each a 20 ms sleep plus one frame, for about 4 seconds of sleep; the
		// final check runs the condition once more so the assert reports its last state.
		for (int i = 0; i < 200 && !condition(); i++)
		{
			System.Threading.Thread.Sleep(20);
			Frames(1);
		}
		Assert.True(condition());
	}
}
