using System;
using System.Collections.Generic;
using System.Linq;

namespace Drasania.Net
{
	/// <summary>
	/// A TurboNet account: its id and password, its names, and the credentials of each identity provider it is logged in with.
	/// </summary>
	public class User
	{
		readonly Dictionary<Type, Credentials> credentials = new Dictionary<Type, Credentials> ();

		public User (String userId, String password, String username, String name, Credentials credentials)
		{
			this.userId = userId;
			this.password = password;
			this.username = username;
			this.name = name;
			if (credentials != null) {
				this.credentials [credentials.GetType ()] = credentials;
			}
		}

		/// <summary>Another player as the server describes them: no password, the provider ids they are known by.</summary>
		public User (String userId, String facebookId, String twitterId, String twitterHandle, String name, String username, long level, double experienceProgress)
			: this (userId, null, username, name, null)
		{
			if (facebookId != null) {
				credentials [typeof(FacebookCredentials)] = new FacebookCredentials (facebookId, null, name);
			}
			if (twitterId != null) {
				credentials [typeof(TwitterCredentials)] = new TwitterCredentials (twitterId, twitterHandle, null, null);
			}
			this.level = level;
			this.experienceProgress = experienceProgress;
		}

		public String userId { get; private set; }

		public String password { get; private set; }

		public String username { get; set; }

		public String name { get; private set; }

		public long level { get; private set; }

		public double experienceProgress { get; private set; }

		public T GetCredentials<T> () where T : class, Credentials
		{
			return credentials.Values.OfType<T> ().FirstOrDefault ();
		}

		public Boolean IsLoggedIn<T> () where T : class, Credentials
		{
			return GetCredentials<T> () != null;
		}

		/// <summary>Drops the credentials of that kind; false when the user was not logged in with it.</summary>
		public Boolean LogOut<T> () where T : class, Credentials
		{
			var types = credentials.Where (entry => entry.Value is T).Select (entry => entry.Key).ToList ();
			foreach (var type in types) {
				credentials.Remove (type);
			}
			return types.Count > 0;
		}

		/// <summary>Takes the other user's credentials, replacing those of the same kind.</summary>
		public void MergeIn (User other)
		{
			foreach (var entry in other.credentials) {
				credentials [entry.Key] = entry.Value;
			}
		}
	}
}
