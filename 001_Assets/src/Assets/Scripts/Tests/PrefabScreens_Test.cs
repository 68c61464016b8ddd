/*
 * Starts the game, then walks screens by sending OnClick to scene objects named by their full
 * hierarchy path, and reads UILabel texts to check what each prefab shows. Click and Text look
 * objects up with GameObject.Find, so a renamed or moved child makes the lookup return null and
 * fails the test there. Some tests connect a user directly on TurboNet; others start the local
 * test server and wait frame by frame for its replies.
 */
using System;
using Drasania.Net;
using SharpUnit;
using UnityEngine;

/// <summary>Screens reached through the main menu's wired buttons, showing what their prefabs hold.</summary>
public class PrefabScreens_Test : GameTestCase
{
	/// <summary>
	/// Base setup runs first, then Game.Start; five frames let start-up finish before any test
	/// clicks a main-menu button.
	/// </summary>
	public override void SetUp()
	{
		base.SetUp();
		Game.Start();
		Frames(5);
	}

	/// <summary>
	/// Sends the same OnClick event a tap would, then runs three frames so menu and popup
	/// transitions finish before the next lookup.
	/// </summary>
	static void Click(string path)
	{
		UICamera.Notify(GameObject.Find(path), "OnClick", null);
		Frames(3);
	}

	static string Text(string path)
	{
		return GameObject.Find(path).GetComponent<UILabel>().text;
	}

	// The rocket shop shows its three packs and the rockets owned.
	[UnitTest]
	public void TestRocketShopShowsThreePacks()
	{
		MonoSingleton<Purchases>.instance.AddFreeRockets(2, "test");
		Click("MenuSystem/MainMenu/Buttons/BuyRockets");
		// The expected count is read back from Purchases rather than fixed, so the two free
		// rockets add to whatever the profile already held.
		Assert.Equal("你有 " + MonoSingleton<Purchases>.instance.GetNumberOfAvailableRockets() + " 火箭", Text("PopupSystem/BuyRockets/numRockets"));
		// Pack labels are children named by index: 0 holds the small pack's count and 2 the large
		// one's.
		Assert.Equal("x" + GameABTests.rocketPackSmall.numRockets, Text("PopupSystem/BuyRockets/packageNumRockets/0"));
		Assert.Equal("x" + GameABTests.rocketPackLarge.numRockets, Text("PopupSystem/BuyRockets/packageNumRockets/2"));
	}

	// The tutorial pages through its messages; the last page's button closes it.
	[UnitTest]
	public void TestTutorialPages()
	{
		MultiMessagePopup.Show("CancelJamTutorial", null);
		Frames(3);
		Assert.Equal("1/2", Text("PopupSystem/CancelJamTutorial/pageCountLabel"));
		string first = Text("PopupSystem/CancelJamTutorial/messageLabel");
		Click("PopupSystem/CancelJamTutorial/nextButton");
		Assert.False(first == Text("PopupSystem/CancelJamTutorial/messageLabel"));
		Click("PopupSystem/CancelJamTutorial/finalPageButton");
		Assert.Equal(null, GameObject.Find("PopupSystem/CancelJamTutorial"));
	}

	// The pits show the golden frame's requirement and lead to the customise screen.
	[UnitTest]
	public void TestPitsPrizeRowAndCustomize()
	{
		Click("MenuSystem/MainMenu/Buttons/Pits");
		Assert.True(GameObject.Find("MenuSystem/Pits/goldenFrameItem/requirements").activeSelf);
		Assert.False(Text("MenuSystem/Pits/goldenFrameItem/requirementLabel") == "");
		Click("MenuSystem/Pits/Customize");
		Assert.NotNull(GameObject.Find("MenuSystem/CustomizeCharacter"));
		Assert.Equal(null, GameObject.Find("MenuSystem/Pits"));
	}

	// The jam round shows a button per level, which opens the level; Info pages through the tutorial.
	[UnitTest]
	public void TestJamRoundLevelsAndTutorial()
	{
		TurboNet turboNet = MonoSingleton<TurboNet>.instance;
		turboNet.ConnectUser(new User("u1", "secret", "rider", "Rider", new GooglePlayCredentials("g1", "Rider")));
		// Milliseconds since the Unix epoch; the round is written as started a second ago and
		// ending far ahead, so it counts as running now.
		long now = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalMilliseconds;
		// The round goes straight into the jam manager's user cache as jamround-current.json, with
		// one level whose name the level button must then show.
		JSON.SaveToFile(Paths.Combine(turboNet.jamManager.userCacheDirectory, "jamround-current.json"), JSON.DeserializeString(
			"{\"round\":{\"id\":\"r7\",\"boardId\":\"jam7\",\"roundNumber\":7,\"startTime\":" + (now - 1000) + ",\"endTime\":" + (now + 100000000) +
			",\"levels\":[{\"index\":0,\"id\":\"l1\",\"name\":\"Dunes\",\"boardId\":\"jam7-l1\"}]}}"));
		turboNet.ConnectUser(turboNet.user);
		Click("MenuSystem/MainMenu/Buttons/Jam");
		Click("MenuSystem/JamMain/infoButton");
		Assert.Equal("1/3", Text("PopupSystem/JamTutorialPopup/pageCountLabel"));
		Click("PopupSystem/JamTutorialPopup/nextButton");
		Click("PopupSystem/JamTutorialPopup/nextButton");
		Click("PopupSystem/JamTutorialPopup/finalPageButton");
		Assert.Equal("Dunes", Text("MenuSystem/JamMain/leftBlock/templateLevelButton(Clone)/lblButtonText"));
		Click("MenuSystem/JamMain/leftBlock/templateLevelButton(Clone)/menuButton");
		Assert.NotNull(GameObject.Find("MenuSystem/JamTrack"));
	}

	// A promotion shows the old and new divisions.
	[UnitTest]
	public void TestDivisionUpdate()
	{
		JamDivisionUpdate popup = MonoSingleton<PopupSystem>.instance.CreatePopup<JamDivisionUpdate>("JamDivisionUpdate");
		// Init(3, 2) moves from division 3 to 2: the description names the new division, the first
		// info column shows the old one, and the second column has no divRoot child.
		popup.Init(3, 2);
		MonoSingleton<PopupSystem>.instance.Push(popup);
		Frames(3);
		Assert.Equal("You've qualified for Division #2", Text("PopupSystem/JamDivisionUpdate/descriptionLabel"));
		Assert.Equal("3", Text("PopupSystem/JamDivisionUpdate/divInfo/0/oldDivisionLabel"));
		Assert.Equal(null, GameObject.Find("PopupSystem/JamDivisionUpdate/divInfo/1/divRoot"));
		Click("PopupSystem/JamDivisionUpdate/Buttons/OK");
		Assert.Equal(null, GameObject.Find("PopupSystem/JamDivisionUpdate"));
	}

	// The account screen shows the linked Google Play account.
	[UnitTest]
	public void TestAccountShowsLinkedAccount()
	{
		MonoSingleton<TurboNet>.instance.ConnectUser(new User("u1", "p1", "anna", "Anna", new GooglePlayCredentials("g1", "AnnaG")));
		Click("MenuSystem/MainMenu/accountSettings");
		Assert.Equal("anna", Text("MenuSystem/AccountSettings/usernameLabel"));
		Assert.Equal("AnnaG", Text("MenuSystem/AccountSettings/vendorSpecificMethod/label"));
		Assert.Equal(null, GameObject.Find("MenuSystem/AccountSettings/vendorSpecificMethod/button"));
	}

	// A Twitter player who connects Google Play gets the rockets of each provider.
	[UnitTest]
	public void TestConnectingGooglePlayGivesItsRockets()
	{
		StartServer();
		User user = null;
		// The Twitter login runs against the local server; Poll must be called each frame before
		// its callback sets user, and the error callback is ignored.
		var login = new TwitterLogin("madskillsmotocross2", Game.version, "android", new TwitterCredentials("200001", "rider", "tw-200001", "s"), u => user = u, (status, message) => { });
		FramesUntil(() => { login.Poll(); return user != null; });
		MonoSingleton<TurboNet>.instance.ConnectUser(user);
		PublicProfile.GetMe().nation = Nation.GetNation("SE");
		Click("MenuSystem/MainMenu/accountSettings");
		Click("MenuSystem/AccountSettings/vendorSpecificMethod/button");
		// The Yes button appears only after the link request, so the test waits for it instead of
		// running a fixed number of frames.
		FramesUntil(() => GameObject.Find("PopupSystem/MessagePopup/Yes") != null);
		Click("PopupSystem/MessagePopup/Yes");
		FramesUntil(() => PrivateProfile.instance.gotGooglePlayRockets);
		Assert.True(PrivateProfile.instance.gotTwitterRockets);
		Assert.True(PrivateProfile.instance.gotGooglePlayRockets);
	}

	// A login left after Facebook's step and then made with Twitter brings no Facebook friends.
	[UnitTest]
	public void TestLoginLeftAfterFacebookThenTwitterHasNoFacebookFriends()
	{
		StartServer();
		PublicProfile.GetMe().nation = Nation.GetNation("SE");
		Click("MenuSystem/MainMenu/accountSettings");
		// With no user connected, the account button opens the first login step instead of the
		// account screen.
		Click("PopupSystem/LoginFlowFirst/Buttons/Facebook");
		FramesUntil(() => GameObject.Find("PopupSystem/LoginFlowUsername") != null);
		Click("PopupSystem/LoginFlowUsername/Buttons/Cancel");
		Click("PopupSystem/LoginFlowFirst/Buttons/Twitter");
		FramesUntil(() => MonoSingleton<TurboNet>.instance.IsLoggedIn<TwitterCredentials>());
		Assert.Equal(null, MonoSingleton<TurboNet>.instance.facebookFriendManager);
	}
}
