using System;
using System.IO;
using Drasania.Net;
using SharpUnit;
using UnityEngine;

public class Jam_Test : GameTestCase
{
	[UnitTest]
	public void TestJamButtonWearsTheCachedEvent()
	{
		// An event kept from an earlier session, with its atlas.
		string events = Paths.Combine(Paths.DocumentsPath, "Events");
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
		MonoSingleton<TurboNet>.instance.ConnectUser(MonoSingleton<TurboNet>.instance.user);
		GameObject.Find("MenuSystem/MainMenu").GetComponent<MainMenu>().OnClickJam();
		Frames(5);
		Assert.Equal("7" + Language.Get("VIP_JAM"), GameObject.Find("MenuSystem/JamMain/title").GetComponent<UILabel>().text);
	}

	[UnitTest]
	public void TestJamWithoutRoundCannotOpen()
	{
		// The server stand-in has no jam round to give (it refuses the request).
		StartServer();
		Game.Start();
		Frames(5);
		MonoSingleton<TurboNet>.instance.ConnectUser(new User("u1", "secret", "rider", "Rider", new GooglePlayCredentials("g1", "Rider")));
		GameObject.Find("MenuSystem/MainMenu").GetComponent<MainMenu>().OnClickJam();
		for (int i = 0; i < 100 && GameObject.Find("PopupSystem/MessagePopup") == null; i++)
		{
			System.Threading.Thread.Sleep(50);
			Frames(1);
		}
		Assert.Equal(Language.Get("OPEN_JAME_FAILED"), GameObject.Find("PopupSystem/MessagePopup/messageLabel").GetComponent<UILabel>().text);
	}
}
