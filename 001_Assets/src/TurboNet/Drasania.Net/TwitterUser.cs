/*
 * A User whose given Twitter credentials the base constructor stores under their runtime type,
 * unless they are null.
 */
using System;

namespace Drasania.Net
{
	public class TwitterUser :
		User
	{
		public TwitterUser (String userId, String password, String username, String name, TwitterCredentials credentials)
			: base (userId, password, username, name, credentials)
		{
		}
	}
}
