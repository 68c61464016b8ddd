/*
 * Signs a player in with Facebook. The constructor itself posts the Facebook id and access token
 * to "login/facebook", so making the object starts the login. It then gives HandleResponse a
 * builder that turns a successful answer into a FacebookUser.
 */
using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	public class FacebookLogin :
		AbstractLogin<FacebookCredentials, FacebookUser>
	{
		public FacebookLogin (String game, String gameVersion, String platform, FacebookCredentials credentials, LoginFinishedDelegate onFinish, LoginFailedDelegate onFail)
			: base (game, gameVersion, platform, credentials, onFinish, onFail)
		{
			IDictionary<String, object> input = new Dictionary<String, object> ();
			input ["facebookId"] = credentials.facebookId;
			input ["accessToken"] = credentials.accessToken;
			requestHandler.SendRequest ("login/facebook", input, delegate (IDictionary<String, object> responseData, Boolean success, ResponseStatus status) {
				HandleResponse (responseData, success, status, delegate {
					var userId = responseData.GetRequiredValue<String> ("userId");
					var password = responseData.GetRequiredValue<String> ("password");
					var name = responseData.GetRequiredValue<String> ("name");
					// Only username is optional here, and it becomes null when the answer leaves
					// it out. Every other field must be present.
					var username = responseData.GetValue<String> ("username", null);
					var facebookId = responseData.GetRequiredValue<String> ("facebookId");
					// The new credentials take facebookId from the server's answer but keep the
					// access token and name that were passed in.
					return new FacebookUser (userId, password, username, name, new FacebookCredentials (facebookId, credentials.accessToken, credentials.name));
				});
			});
		}
	}
}
