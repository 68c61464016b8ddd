/*
 * A User signed in through Facebook, which hands its Facebook credentials to the base.
 */
using System;

namespace Drasania.Net
{
	public class FacebookUser :
		User
	{
		public FacebookUser (String userId, String password, String username, String name, FacebookCredentials credentials)
			: base (userId, password, username, name, credentials)
		{
		}
	}
}
