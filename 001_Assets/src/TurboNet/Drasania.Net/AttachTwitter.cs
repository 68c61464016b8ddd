/*
 * Attaches a Twitter account to an existing user as soon as the object is constructed. The
 * constructor sends a "login/attach/twitter" request signed with the user's id and password,
 * carrying the Twitter id, access token and secret plus the takeover flag. The response goes to a
 * static handler that copies the server's Twitter id and handle into the caller's credentials
 * object and calls onFinish, or reports a status and message through onFail. After construction,
 * Poll is the only member that drives the request handler, so the owner has to keep polling for
 * the request to make progress.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Drasania.Net
{
	public class AttachTwitter :
		Pollable
	{
		public TNRequestHandler requestHandler;

		public delegate void FinishedDelegate (TwitterCredentials credentials);
		public delegate void FailedDelegate (ResponseStatus status, string errorMessage);

		public AttachTwitter (
			String game,
			String gameVersion,
			String platform,
			User user,
			TwitterCredentials credentials,
			Boolean takeOverAccountLogin,
			FinishedDelegate onFinish,
			FailedDelegate onFail)
		{
			// Unlike AuthenticatedClient, this request always uses protocol version "0.6" rather
			// than taking one as an argument.
			requestHandler = new TNRequestHandler (
				game,
				gameVersion,
				platform,
				"0.6",
				user.userId,
				user.password);

			IDictionary<String, object> input = new Dictionary<String, object> ();
			        
			input ["twitterId"] = credentials.twitterId;
			input ["accessToken"] = credentials.accessToken;
			input ["accessTokenSecret"] = credentials.accessTokenSecret;
			input ["takeOverAccountLogin"] = takeOverAccountLogin;
			requestHandler.SendRequest (
				"login/attach/twitter",
				input,
				delegate (IDictionary<String, object> responseData, Boolean success, ResponseStatus status) {
					// The anonymous method captures the caller's credentials object and both
					// delegates, so the static handler can fill in that same object and pick the
					// right callback.
					HandleTNResponse (responseData, success, status, credentials, onFinish, onFail);
				});
		}

		static void HandleTNResponse (
			IDictionary<String, object> responseData,
			Boolean success,
			ResponseStatus status,
			TwitterCredentials credentials,
			FinishedDelegate onFinish,
			FailedDelegate onFail)
		{
			if (success) {
				try {
					// Success mutates the caller's credentials: twitterId is overwritten with the
					// server's value and twitterHandle is filled in. If either read throws, onFail
					// gets INVALID_RESPONSE with the exception text and onFinish is skipped. When
					// only the handle read fails, twitterId has already been replaced.
					credentials.twitterId = responseData.GetRequiredValue<String> ("twitterId");
					credentials.twitterHandle = responseData.GetRequiredValue<String> ("twitterHandle");
					UnityEngine.Debug.Log ("Attached twitterHandle = " + credentials.twitterHandle + " and twitterId = " + credentials.twitterId);
				} catch (Exception e) {
					Debug.LogException (e);
					onFail (ResponseStatus.INVALID_RESPONSE, e.Message);
					return;
				}

				onFinish (credentials);
			} else {
				// If the failed response carries no message, onFail still receives a non-null
				// placeholder string.
				String errorMessage = responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!");
				Debug.LogWarning ("Couldn't attach Twitter user twitterId = " + credentials.twitterId + "\ndue to: " + status + " " + errorMessage);
				onFail (status, errorMessage);
			}
		}

		public void Poll ()
		{
			requestHandler.Poll ();
		}

	}
}
