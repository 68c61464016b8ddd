using UnityEngine;

/// <summary>
/// Lets the player edit a tweet and post it to the signed-in Twitter account.
/// </summary>
public class TweetPopup : Popup
{
	[SerializeField] UIInput input = null;

	public void Init(string tweetText)
	{
		input.value = tweetText;
	}

	void OnClickTweet()
	{
		throw new System.NotImplementedException();
	}
}
