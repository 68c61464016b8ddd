// Stand-in for the TalkingData analytics service: events are logged, not sent.
using UnityEngine;

public static class TalkingData
{
	public static void logEvent(string eventName)
	{
		Debug.Log("TalkingData event: " + eventName);
	}
}
