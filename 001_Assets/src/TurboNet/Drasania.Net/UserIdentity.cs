using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// Another player as the servlets describe them: user id, names and linked Facebook and Twitter accounts.
	/// </summary>
	public abstract class UserIdentity
	{
		internal UserIdentity (IDictionary<String, object> data)
		{
			userId = data.GetRequiredValue<String> ("userId");
			username = data.GetValue<String> ("username", null);
			name = data.GetValue<String> ("name", null);
			facebookId = data.GetValue<String> ("facebookId", null);
			twitterId = data.GetValue<String> ("twitterId", null);
			twitterHandle = data.GetValue<String> ("twitterHandle", null);
		}

		public String userId { get; private set; }

		public String username { get; private set; }

		public String name { get; private set; }

		public String facebookId { get; private set; }

		public String twitterId { get; private set; }

		public String twitterHandle { get; private set; }
	}
}
