using System.Threading;
using Drasania.Net;
using SharpUnit;
using UnityEngine;

public class PremiumJam_Test : GameTestCase
{
	// PJP-2: buying premium weeks goes to the store, which never takes payment: the purchase fails.
	[UnitTest]
	public void TestBuyPremiumIsNotPaid()
	{
		PremiumJamPopup popup = MonoSingleton<PopupSystem>.instance.CreatePopup<PremiumJamPopup>("PremiumJamPopup");
		popup.Init("test");
		MonoSingleton<PopupSystem>.instance.Push(popup);
		Frames(3);
		popup.SendMessage("OnClickBuyPackage1");
		Frames(3);
		Assert.Equal(Language.Get("PurchaseFailed"), GameObject.Find("PopupSystem/MessagePopup/messageLabel").GetComponent<UILabel>().text);
	}

	// SW-8: a message's premium gift is saved on the server, which grants it only for a gift code it issued.
	[UnitTest]
	public void TestGiftPremiumNeedsIssuedCode()
	{
		StartServer();
		User user = null;
		var login = new IdProviderLogin<GooglePlayCredentials>("login/googleplay", "madskillsmotocross2", Game.version, "android",
			new GooglePlayCredentials("gp-7", "Rider"), u => user = u, (status, message) => { });
		for (int i = 0; i < 200 && user == null; i++)
		{
			Thread.Sleep(20);
			login.Poll();
		}
		MonoSingleton<TurboNet>.instance.ConnectUser(user);
		AnalyticsMessageButtonListener.HandleActions("gift?premium=3&code=guessed", "spring");
		for (int i = 0; i < 200 && GameObject.Find("PopupSystem/MessagePopup") == null; i++)
		{
			Thread.Sleep(20);
			Frames(1);
		}
		Assert.Equal("Your premium weeks could not be applied: Unknown gift code", GameObject.Find("PopupSystem/MessagePopup/messageLabel").GetComponent<UILabel>().text);
	}
}
