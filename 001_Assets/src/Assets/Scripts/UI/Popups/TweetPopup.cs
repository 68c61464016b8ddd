using System.Collections.Generic;
using Drasania.Net;
using UnityEngine;

/// <summary>
/// Lets the player edit a tweet and post it (Twitter "statuses/update.json") for the signed-in Twitter account.
/// </summary>
public class TweetPopup : Popup
{
	[SerializeField] UIInput input = null;

	TwitterRequestHandler twitter = new TwitterRequestHandler();

	public void Init(string tweetText)
	{
		input.value = tweetText;
	}

	void OnClickTweet()
	{
		var parameters = new Dictionary<string, object> { { "status", input.value } };
		twitter.SendRequest(HTTPRequestHandler.Method.POST, "statuses/update.json", parameters,
			delegate(bool success, IDictionary<string, object> dictionary, IList<object> list, string error, int? errorCode)
			{
				if (success)
					MonoSingleton<PopupSystem>.instance.Pop();
				else
					Alert.ShowError(Language.Get("Failed"), error);
			});
	}

	protected override void Update()
	{
		twitter.Poll();
		base.Update();
	}
}
