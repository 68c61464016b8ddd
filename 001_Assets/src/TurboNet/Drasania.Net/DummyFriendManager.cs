using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// The friend manager of a provider whose friends the game does not fetch (Game Center, Google Play): no friends.
	/// </summary>
	public class DummyFriendManager :
		Pollable
	{
		public DummyFriendManager (User user)
		{
		}

		public IList<String> GetFriendIds ()
		{
			return new List<String> ();
		}

		public void Poll ()
		{
			// Nothing is ever fetched.
		}
	}
}
