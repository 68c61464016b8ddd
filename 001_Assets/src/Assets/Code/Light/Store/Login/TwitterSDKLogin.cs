/*
 * Turns the plugin's login events into one deferred answer. The event handlers only record the
 * result and unsubscribe, and Poll later calls the matching callback from the caller's frame loop.
 */
using System;
using UnityEngine;

// One Twitter sign-in through the SDK's login dialog; Poll() hands the answer to the caller's callbacks.
public class TwitterSDKLogin : Drasania.Net.Pollable
{
	Action onSuccess;
	Action onCancel;
	Action<string> onFailed;

	bool answered;
	string error;

	public TwitterSDKLogin(Action onSuccess, Action onCancel, Action<string> onFailed)
	{
		this.onSuccess = onSuccess;
		this.onCancel = onCancel;
		this.onFailed = onFailed;

		// Subscribing before the dialog opens means an event raised right away is not missed.
		TwitterManager.loginSucceededEvent += LoginSucceeded;
		TwitterManager.loginFailedEvent += LoginFailed;
		TwitterAndroid.showLoginDialog();
	}

	void LoginSucceeded(string username)
	{
		Debug.Log("Logged in to Twitter as " + username);
		// Stored before answering, so that requests made by the next step use the new token.
		Drasania.Net.TwitterRequestHandler.accessToken = TwitterSDK.oauthToken;
		Answer(null);
	}

	void LoginFailed(string error)
	{
		Answer(error ?? "Unknown Twitter error");
	}

	void Answer(string error)
	{
		TwitterManager.loginSucceededEvent -= LoginSucceeded;
		TwitterManager.loginFailedEvent -= LoginFailed;
		this.error = error;
		answered = true;
	}

	public void Poll()
	{
		if(!answered) {
			return;
		}
		// Reset so that each answer is delivered only once.
		answered = false;

		if(error == null) {
			if(onSuccess != null) onSuccess();
		} else if(error.ToLower().Contains("cancel")) {
			if(onCancel != null) onCancel();
		} else {
			if(onFailed != null) onFailed(error);
		}
	}
}
