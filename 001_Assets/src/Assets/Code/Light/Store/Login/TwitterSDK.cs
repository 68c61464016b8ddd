using System;
using System.Collections.Generic;
using UnityEngine;

public static class TwitterSDK
{
	public static string oauthToken
	{
		get
		{
			return TwitterAndroid.getAccessToken();
		}
	}

	public static string oauthTokenSecret
	{
		get
		{
			return TwitterAndroid.getAccessTokenSecret();
		}
	}

	public static bool IsLoggedIn()
	{
		return TwitterAndroid.isLoggedIn() && !string.IsNullOrEmpty(TwitterAndroid.getAccessToken());
	}

	public static TwitterSDKLogin Login(Action onSuccess, Action onCancel, Action<string> onFailed)
	{
		return new TwitterSDKLogin(onSuccess, onCancel, onFailed);
	}

	public static void Logout()
	{
		TwitterAndroid.logout();
		Drasania.Net.TwitterRequestHandler.accessToken = null;
	}

	// The native tweet composer exists on iOS only; elsewhere TweetPopup posts the tweet.
	public static bool CanIOSUserTweet()
	{
		return Application.platform == RuntimePlatform.IPhonePlayer;
	}

	// Without the composer's screen the text is posted as it stands.
	public static void ShowIOSTweetComposer(string text)
	{
		PerformRequest("post", "/1.1/statuses/update.json", new Dictionary<string, string> { { "status", text } });
	}

	public static void PerformRequest(string method, string path, Dictionary<string, string> parameters)
	{
		TwitterAndroid.performRequest(method, path, parameters);
	}
}
