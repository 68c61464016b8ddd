/*
 * Logs in with Twitter as soon as it is constructed. It posts the id, token and secret to
 * login/twitter, then builds a TwitterUser from the answer through the base class's
 * HandleResponse.
 */
using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	public class TwitterLogin :
		AbstractLogin<TwitterCredentials, TwitterUser>
	{
		public TwitterLogin (String game, String gameVersion, String platform, TwitterCredentials credentials, LoginFinishedDelegate onFinish, LoginFailedDelegate onFail)
			: base (game, gameVersion, platform, credentials, onFinish, onFail)
		{
			IDictionary<String, object> input = new Dictionary<String, object> ();
			input ["twitterId"] = credentials.twitterId;
			input ["accessToken"] = credentials.accessToken;
			input ["accessTokenSecret"] = credentials.accessTokenSecret;
			requestHandler.SendRequest ("login/twitter", input, delegate (IDictionary<String, object> responseData, Boolean success, ResponseStatus status) {
				HandleResponse (responseData, success, status, delegate {
					var userId = responseData.GetRequiredValue<String> ("userId");
					var password = responseData.GetRequiredValue<String> ("password");
					var name = responseData.GetRequiredValue<String> ("name");
					// The username may be absent. The other fields are read as required.
					var username = responseData.GetValue<String> ("username", null);
					// The passed credentials object is updated in place, so the caller's instance
					// also gets the server's id and handle.
					credentials.twitterId = responseData.GetRequiredValue<String> ("twitterId");
					credentials.twitterHandle = responseData.GetRequiredValue<String> ("twitterHandle");
					return new TwitterUser (userId, password, username, name, credentials);
				});
			});
		}
	}
}
