using UnityEngine;

/// <summary>
/// The bridge to the Android side of the game (the Java class below): purchases through the Android store
/// and the exit request.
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

	/// <summary>Asks the Android store for the gift pack.</summary>
	public static void BuyGift()
	{
		CallAndroid("BuyGift");
	}

	/// <summary>Asks the Android store for a rocket pack (rocket20, rocket80, rocket500).</summary>
	public static void BuyRocket(Popup popup, string pack)
	{
		CallAndroid("BuyRocket", pack);
	}

	/// <summary>Asks the Android store for the VIP (premium jam) pack.</summary>
	public static void BuyVip()
	{
		CallAndroid("BuyVip");
	}
}
