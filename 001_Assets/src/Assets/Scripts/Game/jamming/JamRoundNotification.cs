using System;
using UnityEngine;
using Drasania.Net;

/// <summary>
/// Tells the player when the next jam round opens: once per round, a local notification is scheduled for the
/// end of the round the player has entered.
/// </summary>
public static class JamRoundNotification
{
    private const string scheduledRoundKey = "jamRoundNotification";

    public static void CheckSendNotification(JamRound jamRound)
    {
        if (jamRound.isClosed || PlayerPrefs.GetString(scheduledRoundKey, string.Empty) == jamRound.id)
        {
            return;
        }

        int delaySeconds = (int)(jamRound.endTime - TimeUtil.serverTimeIfAvailable).TotalSeconds;
        using (AndroidJavaClass notifications = new AndroidJavaClass("com.drasania.madskillsmotocross2.LocalNotification"))
        {
            notifications.CallStatic("schedule", "jam_round", delaySeconds, "Mad Skills Motocross 2", "A new Jam round is open. Come and race!");
        }
        PlayerPrefs.SetString(scheduledRoundKey, jamRound.id);
        PlayerPrefs.Save();
    }
}
