using System;
using Drasania.Net;
using UnityEngine;

/// <summary>
/// One free rocket a day: the first start of the game on a new (server) day gives it.
/// </summary>
public static class FreeRocketManager
{
	const string lastDayKey = "lastDailyFreeRocketDay";

	public static void TryGetDailyFreeRocket()
	{
		string today = TimeUtil.serverTimeIfAvailable.ToString("yyyy-MM-dd");
		if (PlayerPrefs.GetString(lastDayKey, "") == today)
		{
			return;
		}
		PlayerPrefs.SetString(lastDayKey, today);
		PlayerPrefs.Save();

		Purchases purchases = MonoSingleton<Purchases>.instance;
		purchases.AddFreeRockets(1, "daily");
		purchases.Save();
	}
}
