using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	public class FacebookCredentials :
		Credentials
	{
		public delegate void FetchFacebookIdDelegate (Boolean success, FacebookCredentials credentials, String errorMessage, Boolean validAccessToken);
		public delegate void FetchFacebookAppIdDelegate (Boolean success, String facebookAppId, String errorMessage, Boolean validAccessToken);

		/// <summary>Credentials of a fresh Facebook session: only the token is known until FetchFacebookId.</summary>
		public FacebookCredentials (String accessToken) : this (null, accessToken, null)
		{
		}

		public FacebookCredentials (String facebookId, String accessToken, String name)
		{
			this.facebookId = facebookId;
			this.accessToken = accessToken;
			this.name = name;
		}

		public String facebookId { get; private set; }

		public String accessToken { get; private set; }

		public String name { get; private set; }

		/// <summary>
		/// Asks the Graph API who the token belongs to and hands back credentials with that Facebook id and name.
		/// </summary>
		public void FetchFacebookId (FBGraphRequestHandler requestHandler, FetchFacebookIdDelegate onFinished)
		{
			requestHandler.SendRequest ("me", delegate (IDictionary<String, object> responseData, Boolean success, Boolean validAccessToken) {
				if (!success) {
					onFinished (false, this, FBGraphRequestHandler.GetErrorMessage (responseData), validAccessToken);
					return;
				}
				FacebookCredentials credentials;
				try {
					credentials = new FacebookCredentials (responseData.GetRequiredValue<String> ("id"), accessToken, responseData.GetValue<String> ("name", null));
				} catch (Exception e) {
					onFinished (false, this, e.Message, validAccessToken);
					return;
				}
				onFinished (true, credentials, null, validAccessToken);
			});
		}

		/// <summary>
		/// Asks the Graph API which Facebook app the token was given to.
		/// </summary>
		public void FetchFacebookAppId (FBGraphRequestHandler requestHandler, FetchFacebookAppIdDelegate onFinished)
		{
			requestHandler.SendRequest ("app", delegate (IDictionary<String, object> responseData, Boolean success, Boolean validAccessToken) {
				if (!success) {
					onFinished (false, null, FBGraphRequestHandler.GetErrorMessage (responseData), validAccessToken);
					return;
				}
				String appId;
				try {
					appId = responseData.GetRequiredValue<String> ("id");
				} catch (Exception e) {
					onFinished (false, null, e.Message, validAccessToken);
					return;
				}
				onFinished (true, appId, null, validAccessToken);
			});
		}
	}
}
