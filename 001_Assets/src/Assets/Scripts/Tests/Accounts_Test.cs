/*
 * Tests account flows of the running game (logging out, restarting with a saved Twitter user, a
 * logged-out leaderboard) while every HTTP request goes through TestingWWW, which the test answers
 * itself. SetUp installs that type after the base set-up, and Answer fills in the newest request
 * so the game can go on to its next step.
 */
using Drasania.Net;
using SharpUnit;
using UnityEngine;

public class Accounts_Test : GameTestCase
{
	public override void SetUp()
	{
		base.SetUp();
		// From here on HTTPRequestHandler makes TestingWWW objects, which Answer casts latestWww
		// to.
		HTTPRequestHandler.SetWWWType(typeof(TestingWWW));
	}

	public override void TearDown()
	{
		HTTPRequestHandler.SetWWWType(typeof(RealWWW));
		// The token is static, so without clearing it here it would outlast the engine reset into
		// the next test.
		TwitterRequestHandler.accessToken = null;
		base.TearDown();
	}

	static TestingWWW Answer(string urlPart, string json)
	{
		// Only the newest request can be answered, so Answer calls must follow the order the game
		// sends requests in; a wrong URL fails with the actual URL as message.
		var www = (TestingWWW)HTTPRequestHandler.latestWww;
		Assert.True(www.url.Contains(urlPart), www.url);
		www.text = json;
		www.isDone = true;
		// Two frames let the game read the answer and act on it, e.g. send its next request.
		Frames(2);
		return www;
	}

	// Logging out uploads the progress first, then wipes it from the device, the follows of the account too.
	[UnitTest]
	public void TestSwapUserUploadsThenWipesProgress()
	{
		System.IO.Directory.CreateDirectory(Paths.Combine(Paths.DocumentsPath, "TurboNet"));
		System.IO.File.WriteAllText(Paths.Combine(Paths.DocumentsPath, "TurboNet", "followed.json"), "{\"followed facebook users\":[],\"followed twitter users\":[\"200002\"]}");
		TurboNet turboNet = MonoSingleton<TurboNet>.instance;
		Assert.True(turboNet.followManager.IsFollowingTwitterUser("200002"));
		turboNet.ConnectUser(new User("u1", "pw", "rider", "Rider", null));
		MonoSingleton<Purchases>.instance.AddFreeRockets(5, "test");
		MonoSingleton<MenuSystem>.instance.Push("AccountSettings");
		Frames(2);
		GameObject.Find("MenuSystem/AccountSettings").SendMessage("OnClickSwapUser");
		UICamera.Notify(GameObject.Find("PopupSystem/MessagePopup/Log out"), "OnClick", null);
		// Logging out first reads the account's server data, then writes it back merged with local
		// progress, which must hold the five free rockets.
		Answer("getuserdata", "{\"result\":\"SUCCESS\",\"data\":{}}");
		Assert.True(((string)HTTPRequestHandler.latestParameters["json"]).Contains("Free Rockets"));
		Answer("setuserdata", "{\"result\":\"SUCCESS\"}");
		Assert.False(turboNet.IsAuthenticated());
		Assert.Equal(0, MonoSingleton<Purchases>.instance.GetNumberOfFreeRockets());
		Assert.False(turboNet.followManager.IsFollowingTwitterUser("200002"));
		Assert.True(GameObject.Find("PopupSystem/ActivityPopup") == null);
	}

	// At a restart the saved Twitter user logs in again and fetches its friends with its own token.
	[UnitTest]
	public void TestRestartFetchesTwitterFriendsWithToken()
	{
		TwitterAndroid.showLoginDialog();
		Frames(1);
		MonoSingleton<TurboNet>.instance.ConnectUser(new User("u1", "pw", "rider", "Rider", new TwitterCredentials("200001", "rider", "tw-200001", "s")));
		EngineHost.Reset();
		TurboNet turboNet = MonoSingleton<TurboNet>.instance;
		Frames(1);
		Answer("friends/list.json?user_id=200001&skip_status=true&access_token=tw-200001", "{\"users\":[{\"id\":200002,\"screen_name\":\"pal\"}],\"next_cursor_str\":\"0\"}");
		Assert.Equal("pal", turboNet.followManager.GetTwitterHandle("200002"));
	}

	// A time-attack track tapped while logged out asks for a login instead of opening a board it has not.
	[UnitTest]
	public void TestLoggedOutLeaderboardAsksForLogin()
	{
		TrackLeaderboard menu = MonoSingleton<MenuSystem>.instance.CreateMenu<TrackLeaderboard>();
		menu.Init(Divisions.instance.divisions[0].tracks[0], false, true);
		MonoSingleton<MenuSystem>.instance.Push(menu);
		Frames(2);
		Assert.True(MonoSingleton<PopupSystem>.instance.Peek() is LoginFlowFirst);
	}
}
