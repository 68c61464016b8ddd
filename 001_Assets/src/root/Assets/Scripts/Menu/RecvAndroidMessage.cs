using UnityEngine;

/// <summary>
/// The bridge to the Android side of the game (the Java class below): purchases through the Android store
/// and the exit request. The Android side answers purchases by sending messages to this object.
/// </summary>
public class RecvAndroidMessage : MonoBehaviour
{
	private const string javaClass = "com.drasania.madskillsmotocross2.AndroidBridge";

	private static void CallAndroid(string method, params object[] args)
	{
		using (AndroidJavaClass bridge = new AndroidJavaClass(javaClass))
		{
			bridge.CallStatic(method, args);
		}
	}

	/// <summary>Asks the Android side to close the game (it confirms with the player).</summary>
	public static void ExitReq()
	{
		CallAndroid("ExitReq");
	}

	/// <summary>Asks the Android store for the gift pack; a paid purchase comes back as OnBuyGift.</summary>
	public static void BuyGift()
	{
		EnsureReceiver();
		CallAndroid("BuyGift");
	}

	private static Popup rocketPopup;

	private static string rocketPack;

	/// <summary>
	/// Asks the Android store for a rocket pack (rocket20, rocket80, rocket500); a paid purchase comes back as
	/// OnBuyRocket, which then refreshes the rocket shop popup given (if any).
	/// </summary>
	public static void BuyRocket(Popup popup, string pack)
	{
		EnsureReceiver();
		rocketPopup = popup;
		rocketPack = pack;
		CallAndroid("BuyRocket", pack);
	}

	/// <summary>Asks the Android store for the VIP (premium jam) pack; a paid purchase comes back as OnBuyVip.</summary>
	public static void BuyVip()
	{
		EnsureReceiver();
		CallAndroid("BuyVip");
	}

	private static void EnsureReceiver()
	{
		if (GameObject.Find("RecvAndroidMessage") == null)
		{
			GameObject o = new GameObject("RecvAndroidMessage");
			Object.DontDestroyOnLoad(o);
			o.AddComponent<RecvAndroidMessage>();
		}
	}

	/// <summary>The Android store paid the gift pack: it is owned from now on.</summary>
	private void OnBuyGift(string result)
	{
		if (result == "paid")
		{
			PlayerPrefs.SetInt("gift", 1);
			PlayerPrefs.Save();
		}
	}

	/// <summary>The Android store paid the rocket pack asked for last: its rockets are the player's.</summary>
	private void OnBuyRocket(string result)
	{
		if (result != "paid")
		{
			return;
		}
		foreach (GameABTests.RocketPack pack in new[] { GameABTests.rocketPackSmall, GameABTests.rocketPackMedium, GameABTests.rocketPackLarge })
		{
			if (pack.purchaseId == rocketPack)
			{
				Purchases purchases = MonoSingleton<Purchases>.instance;
				purchases.AddPurchaseRockets(pack.numRockets);
				purchases.Save();
			}
		}
		if (rocketPopup != null)
		{
			rocketPopup.SendMessage("UpdateNumRockets");
			rocketPopup.SendMessage("ShowRocketCount");
		}
	}

	/// <summary>The Android store paid the VIP pack: it is owned from now on.</summary>
	private void OnBuyVip(string result)
	{
		if (result == "paid")
		{
			PlayerPrefs.SetInt("vip", 1);
			PlayerPrefs.Save();
		}
	}
}
