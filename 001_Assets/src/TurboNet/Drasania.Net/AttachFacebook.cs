/*
 * Sends one request to attach Facebook credentials to an existing account as soon as the object is
 * constructed. Its answer arrives only through Poll, which the caller must keep calling. A failed
 * answer, or an exception while reading the reply, goes to onFail.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Drasania.Net
{
	/// <summary>
	/// Adds a Facebook login to the current account (or, with takeOverAccountLogin, moves it here from another account).
	/// </summary>
	public class AttachFacebook :
		Pollable
	{
		public delegate void FinishedDelegate (FacebookCredentials credentials);
		public delegate void FailedDelegate (ResponseStatus status, String errorMessage);

		readonly TNRequestHandler requestHandler;

		public AttachFacebook (
			String game,
			String gameVersion,
			String platform,
			User user,
			FacebookCredentials credentials,
			Boolean takeOverAccountLogin,
			FinishedDelegate onFinish,
			FailedDelegate onFail)
		{
			// The request is authenticated as the given user, unlike a login, which has no user
			// yet.
			requestHandler = new TNRequestHandler (game, gameVersion, platform, "0.6", user.userId, user.password);

			IDictionary<String, object> input = new Dictionary<String, object> ();
			input ["facebookId"] = credentials.facebookId;
			input ["accessToken"] = credentials.accessToken;
			input ["takeOverAccountLogin"] = takeOverAccountLogin;
			requestHandler.SendRequest ("login/attach/facebook", input, delegate (IDictionary<String, object> responseData, Boolean success, ResponseStatus status) {
				if (!success) {
					String errorMessage = responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!");
					Debug.LogWarning ("Couldn't attach Facebook user facebookId = " + credentials.facebookId + "\ndue to: " + status + " " + errorMessage);
					onFail (status, errorMessage);
					return;
				}
				FacebookCredentials attached;
				try {
					// The facebookId is taken from the server's reply, not from the input, while
					// the token and name are kept from the caller's credentials.
					attached = new FacebookCredentials (responseData.GetRequiredValue<String> ("facebookId"), credentials.accessToken, credentials.name);
				} catch (Exception e) {
					Debug.LogException (e);
					onFail (ResponseStatus.INVALID_RESPONSE, e.Message);
					return;
				}
				onFinish (attached);
			});
		}

		public void Poll ()
		{
			requestHandler.Poll ();
		}
	}
}
