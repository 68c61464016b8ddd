/*
 * The constructor sends one attach request to the servlet the subclass names, and the answer is
 * handled only while Poll drives the request handler. A failed answer, or a successful one without
 * a usable playerId, goes to onFail with the credentials; otherwise onFinish gets the credentials.
 */
using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// Adds a Game Center / Google Play login (player id and alias) to the current account.
	/// </summary>
	public abstract class AttachIdProvider<TCredentials> : Pollable where TCredentials : IdProviderCredentials
	{
		public delegate void FinishedDelegate(TCredentials credentials);
		public delegate void FailedDelegate(TCredentials credentials, ResponseStatus status, string errorMessage);

		readonly TNRequestHandler requestHandler;

		protected AttachIdProvider(string attachServlet, string game, string gameVersion, string platform, User user, TCredentials credentials, FinishedDelegate onFinish, FailedDelegate onFail)
		{
			// Unlike AbstractLogin, which passes null for both, this handler sends the existing
			// user's id and password, so the attach applies to that account.
			requestHandler = new TNRequestHandler(game, gameVersion, platform, "0.6", user.userId, user.password);

			IDictionary<string, object> input = new Dictionary<string, object>();
			input["playerId"] = credentials.playerId;
			input["name"] = credentials.alias;
			input["takeOverAccountLogin"] = false;
			requestHandler.SendRequest(attachServlet, input, (responseData, success, status) =>
			{
				if (!success)
				{
					string errorMessage = responseData.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!");
					UnityEngine.Debug.LogWarning("Couldn't attach " + credentials.providerName + " PlayerId = " + credentials.playerId + "\ndue to: " + status + " " + errorMessage);
					onFail(credentials, status, errorMessage);
					return;
				}
				try
				{
					// A missing or non-string playerId throws here and is reported as
					// INVALID_RESPONSE; on success the server's playerId overwrites the one in the
					// caller's credentials object.
					credentials.playerId = responseData.GetRequiredValue<string>("playerId");
				}
				catch (Exception e)
				{
					UnityEngine.Debug.LogException(e);
					onFail(credentials, ResponseStatus.INVALID_RESPONSE, e.Message);
					return;
				}
				onFinish(credentials);
			});
		}

		public void Poll()
		{
			requestHandler.Poll();
		}
	}
}
