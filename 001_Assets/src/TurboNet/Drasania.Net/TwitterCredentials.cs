/*
 * Holds a Twitter account's id, handle, access token and token secret. The setters let a login
 * overwrite the id and handle with the server's values.
 */
using System;

namespace Drasania.Net
{
	public class TwitterCredentials :
		Credentials
	{
		public TwitterCredentials (String twitterId, String twitterHandle, String accessToken, String accessTokenSecret)
		{
			this.twitterId = twitterId;
			this.twitterHandle = twitterHandle;
			this.accessToken = accessToken;
			this.accessTokenSecret = accessTokenSecret;
		}

		public String twitterId { get; set; }

		public String twitterHandle { get; set; }

		public String accessToken { get; set; }

		public String accessTokenSecret { get; set; }
	}
}
