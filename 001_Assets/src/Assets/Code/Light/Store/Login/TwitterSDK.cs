/*
 * Wraps the Android Twitter plugin. The token and secret are read straight from the plugin, logins
 * go through a pollable TwitterSDKLogin, and logout also clears the access token that
 * TwitterRequestHandler uses.
 */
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
		// A session counts only when the plugin reports one and a non-empty access token exists.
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

	// The native tweet composer exists on iOS only; the Android build has none, so TweetPopup posts the tweet.
	public static bool CanIOSUserTweet()
	{
		return false;
	}

	public static void ShowIOSTweetComposer(string text)
	{
		throw new NotSupportedException("No native tweet composer on Android");
	}

	public static void PerformRequest(string method, string path, Dictionary<string, string> parameters)
	{
		TwitterAndroid.performRequest(method, path, parameters);
	}
}
