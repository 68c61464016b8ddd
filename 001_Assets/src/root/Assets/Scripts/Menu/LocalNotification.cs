using UnityEngine;

/// <summary>The game's local notifications, through its Android notification plug-in.</summary>
public static class LocalNotification
{
	public static void ClearBadge()
	{
		using (AndroidJavaClass notifications = new AndroidJavaClass("com.drasania.madskillsmotocross2.LocalNotification"))
		{
			notifications.CallStatic("clearBadge");
		}
	}
}
