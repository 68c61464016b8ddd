using System.Collections.Generic;
using Drasania.Net;
using UnityEngine;

/// <summary>
/// Tells the game's team about a Twitter power user (many followers) playing the game: one email per Twitter account,
/// sent by the server (servlet "notifypoweruser"). Remembered in PlayerPrefs once sent.
/// </summary>
public class PowerUserNotification
{
	const int powerUserFollowers = 10000;

	readonly string twitterId;
	readonly string twitterHandle;
	readonly int numFollowers;

	public PowerUserNotification(string twitterId, string twitterHandle, int numFollowers)
	{
		this.twitterId = twitterId;
		this.twitterHandle = twitterHandle;
		this.numFollowers = numFollowers;
	}

	public static bool IsPowerUser(int numFollowers)
	{
		return numFollowers >= powerUserFollowers;
	}

	string sentKey
	{
		get { return "powerUserEmailSent_" + twitterId; }
	}

	public bool didSendEmail
	{
		get { return PlayerPrefs.GetInt(sentKey, 0) == 1; }
	}

	/// <summary>Asks the server to send the email; poll the request handler for the answer.</summary>
	public void Send(TNRequestHandler requestHandler)
	{
		var data = new Dictionary<string, object> {
			{ "twitterId", twitterId },
			{ "twitterHandle", twitterHandle },
			{ "numFollowers", numFollowers }
		};
		requestHandler.SendRequest("notifypoweruser", data, delegate(IDictionary<string, object> responseData, bool success, ResponseStatus status)
		{
			if (success)
			{
				PlayerPrefs.SetInt(sentKey, 1);
				PlayerPrefs.Save();
			}
		});
	}
}
