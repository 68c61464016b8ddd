/*
 * Thin static wrapper over the Prime31 Android Facebook plugin: token and session queries, init,
 * login, logout, and subscription to its session-opened and login-failed events.
 */
using Prime31;
using System;
using UnityEngine;

public static class FacebookSDK
{
	public static string accessToken
	{
		get
		{
			return FacebookAndroid.getAccessToken();
		}
	}
	
	public static bool isSessionValid()
	{
		// Valid only when the plugin reports a valid session and also returns a non-empty token.
		return FacebookAndroid.isSessionValid() && !string.IsNullOrEmpty(FacebookAndroid.getAccessToken());
	}
	
	public static void Init()
	{
		Debug.Log("Facebook SDK Init");
		FacebookAndroid.init(debugLoggingEnabled: true);
	}

	public static void Login()
	{
		FacebookAndroid.login();
	}
	
	public static void AddLoginListeners(Action loginSuccessful, Action<P31Error> loginFailed)
	{
		FacebookManager.sessionOpenedEvent += loginSuccessful;
		FacebookManager.loginFailedEvent += loginFailed;
	}
	
	public static void RemoveLoginListeners(Action loginSuccessful, Action<P31Error> loginFailed)
	{
		FacebookManager.sessionOpenedEvent -= loginSuccessful;
		FacebookManager.loginFailedEvent -= loginFailed;
	}
	
	public static void Logout()
	{
		FacebookAndroid.logout();
	}
}
