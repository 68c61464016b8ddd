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
}
