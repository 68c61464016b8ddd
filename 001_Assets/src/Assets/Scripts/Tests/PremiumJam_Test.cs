using Drasania.Net;
using SharpUnit;
using UnityEngine;

public class PremiumJam_Test : GameTestCase
{
	// Buying premium weeks goes to the store, which never takes payment: the purchase fails.
	[UnitTest]
	public void TestBuyPremiumIsNotPaid()
	{
		PremiumJamPopup popup = MonoSingleton<PopupSystem>.instance.CreatePopup<PremiumJamPopup>("PremiumJamPopup");
		popup.Init("test");
		MonoSingleton<PopupSystem>.instance.Push(popup);
		Frames(3);
		// The store takes no payment, so the failure message is the expected outcome.
		popup.SendMessage("OnClickBuyPackage1");
		Frames(3);
		Assert.Equal(Language.Get("PurchaseFailed"), GameObject.Find("PopupSystem/MessagePopup/messageLabel").GetComponent<UILabel>().text);
	}

	// A message's premium gift is saved on the server, which grants it only for a gift code it issued.
	[UnitTest]
	public void TestGiftPremiumNeedsIssuedCode()
	{
		StartServer();
		LogIn("gp-7");
		// The server never issued this code, so it refuses the gift and its error appears in the
		// message.
		AnalyticsMessageButtonListener.HandleActions("gift?premium=3&code=guessed", "spring");
		FramesUntil(() => GameObject.Find("PopupSystem/MessagePopup") != null);
		Assert.Equal("Your premium weeks could not be applied: Unknown gift code", GameObject.Find("PopupSystem/MessagePopup/messageLabel").GetComponent<UILabel>().text);
	}

	// An issued gift code gives its premium weeks, which the refreshed jam round tells.
	[UnitTest]
	public void TestGiftPremiumWithIssuedCode()
	{
		StartServer();
		// Registered before login, mapping the code to 3 weeks; the message reports that count.
		server.premiumGiftCodes["SPRING3"] = 3;
		LogIn("gp-7");
		AnalyticsMessageButtonListener.HandleActions("gift?premium=3&code=SPRING3", "spring");
		FramesUntil(() => GameObject.Find("PopupSystem/MessagePopup") != null);
		Assert.Equal("You now have 3 premium weeks!", GameObject.Find("PopupSystem/MessagePopup/messageLabel").GetComponent<UILabel>().text);
	}

	// A store receipt the server refuses leaves the round without premium weeks.
	[UnitTest]
	public void TestRefusedReceiptGivesNoPremium()
	{
		StartServer();
		LogIn("gp-7");
		JamManager jam = MonoSingleton<TurboNet>.instance.jamManager;
		// The server refuses this receipt; the listener must be polled until done before its error
		// is set.
		PremiumJam.PurchaseListener listener = jam.premiumJam.SavePurchase(3, new PurchaseReceipt("com.drasania.madskillsmotocross2.premium.n3", "GooglePlay", "receipt"), null);
		FramesUntil(() => { listener.Poll(); return listener.isDone; });
		// Refreshed after the refusal so the round is read fresh from the server, and it must show
		// 0 premium rounds.
		jam.cachedJamRound.RefreshNow(null);
		FramesUntil(() => { jam.cachedJamRound.Poll(); return jam.cachedJamRound.HasItem(); });
		Assert.Equal("The store could not verify the receipt", listener.errorMessage);
		Assert.Equal(0L, jam.cachedJamRound.Get().premiumRoundsLeft);
	}
}
