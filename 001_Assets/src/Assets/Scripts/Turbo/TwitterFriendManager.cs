using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;

namespace Drasania.Net {
	/// <summary>
	/// Keeps a Twitter id to screen name map, built page by page from the friends list API and
	/// persisted as JSON.
	/// </summary>
	public class TwitterFriendManager : Pollable {
		public delegate void FriendsUpdatedDelegate(TwitterFriendManager theFriendManager, bool friendsChanged);
		public delegate void FriendsUpdateFailedDelegate(TwitterFriendManager theFriendManager);
		public delegate void InvalidAccessTokenListener(TwitterCredentials credentials);
		public static readonly int pageRequestTimeout = 20;
		public static readonly double listGoesStaleAfter = 900;

		bool isUpdatingFriendList = false;
		string nextFetchFriendPageCursor = null;
		TwitterRequestHandler requestHandler;
		Dictionary<string, string> friendsIdToName;
		public User user;

		public DateTime requestLastSent { private get; set; }
		public DateTime friendsLastUpdated { get; set; }
		public FriendsUpdatedDelegate friendsUpdatedDelegate;
		public FriendsUpdateFailedDelegate friendsUpdateFailedDelegate;
		public InvalidAccessTokenListener invalidAccessTokenListener;

		public TwitterFriendManager(User user, InvalidAccessTokenListener invalidAccessTokenListener = null) {
			this.user = user;
			this.invalidAccessTokenListener = invalidAccessTokenListener;
			this.friendsIdToName = new Dictionary<string, string>();
			// Load does not change this value, so a loaded list counts as stale until a fetch
			// completes.
			this.friendsLastUpdated = DateTime.MinValue; // Updated on load (from filesystem) / friends fetch
		}

		// Get the name of a twitter user. Caller's responsibility to make sure there's sufficient knowledge (downloaded friends)
		public string GetFriendName(string twitterId) {
			if(!this.friendsIdToName.ContainsKey(twitterId)) {
				return null;
			} else {
				return this.friendsIdToName[twitterId];
			}
		}

		public bool IsFriend(string twitterId) {
			return friendsIdToName.ContainsKey(twitterId);
		}

		public IList<string> GetFriendIds() {
			return new List<string>(friendsIdToName.Keys);
		}

		public bool IsUpdatingFriendList() {
			return isUpdatingFriendList;
		}
		
		public void StartUpdateFriends() {
			StartUpdateFriends(null, null);
		}

		// No guarantee that a friends update is started, you should observe success/failhandlers to make sure
		// eg. a friends update could be in progress, or the friendmanager might not have the user auth to do it
		public void StartUpdateFriends(FriendsUpdatedDelegate onSuccess, FriendsUpdateFailedDelegate onFail) {
			// Add handlers, so that everyone who initiated a friends update can observe the end result
			this.friendsUpdatedDelegate += onSuccess;
			this.friendsUpdateFailedDelegate += onFail;

			// No fetch starts while one is running or when the user has no Twitter login. Handlers
			// are still registered in that case.
			if(!this.IsUpdatingFriendList() && user.IsLoggedIn<TwitterCredentials>()) { 
				FetchNextFriendPage(null);
				this.isUpdatingFriendList = true;
			}
		}

		private void FetchNextFriendPage(string pageCursor) {
			var twitterCreds = user.GetCredentials<TwitterCredentials>();

			// Set up to fetch next friend page
			this.nextFetchFriendPageCursor = pageCursor;
			this.requestLastSent = DateTime.UtcNow;

			// Compose URL
			StringBuilder url = new StringBuilder();
			url.Append("/friends/list.json?user_id=");
			url.Append(twitterCreds.twitterId);
			
			if(pageCursor != null) {
				url.Append("&cursor=");
				url.Append(pageCursor);
			}
			url.Append("&skip_status=true");

			// Request twitter API
			requestHandler = new TwitterRequestHandler();
			requestHandler.SendRequest(
				HTTPRequestHandler.Method.GET, 
				url.ToString(),
				null,
				new TwitterRequestHandler.TwitterResponseDelegate(FetchFriendPageFinished)
			);
		}

		private void FetchFriendPageFinished(bool success, IDictionary<string, object> dictionary, IList<object> list, string error, int? errorCode) {
			if(success) {
				try {
					MutableDictionary model = new MutableDictionary(new Dictionary<string, object>(dictionary));
					var users = (MutableDictionary.Array)model["users"];
					if(DebugSettings.instance.verboseTwitterLogging) {
						Debug.Log("Got " + users.Count + " Twitter friends cursor=" + nextFetchFriendPageCursor + " dictionary:\n" + model.Serialize());
					} else {
						Debug.Log("Got " + users.Count + " Twitter friends cursor=" + nextFetchFriendPageCursor);
					}

					// Clear old friends if first page
					if(nextFetchFriendPageCursor == null) {
						this.friendsIdToName.Clear();
					}

					// Process list of users (each twitter user and info)
					for(int i = 0; i < users.Count; i++) {
						var user = (MutableDictionary)users[i];
						long? uobjid = (long?)user["id"];

						// Entries without an id are skipped. For duplicate ids, the first screen
						// name seen is kept.
						if(uobjid == null) {
							continue;
						}
						string userid = uobjid.Value.ToString();
						string screenName = (string)user["screen_name"];

						// Add if not already in dictionary
						if(!this.friendsIdToName.ContainsKey(userid))
							this.friendsIdToName[userid] = screenName;
					}

					// Check if there are more pages
					string prevCursor = (string)model["previous_cursor_str"];
					string nextCursor = (string)model["next_cursor_str"];
				
					// Paging stops on a null cursor, a cursor equal to the previous one, or "0".
					if(nextCursor != null && !nextCursor.Equals(prevCursor) && !nextCursor.Equals("0")) {
						// There are more friends
						Debug.Log("Fetching next Twitter friends page...");
						this.FetchNextFriendPage(nextCursor);
						return;
					}
				} catch(System.Exception e) {
					Debug.LogException(e);
					success = false;
				}

				if(success) {
					friendsLastUpdated = DateTime.UtcNow;
					
					FriendsUpdatedDelegate handler = this.friendsUpdatedDelegate; // temp local handler to prevent callback double-invokation 
					// Both lists are cleared before invoking. Handlers added during the callback
					// survive for the next run, and none fires twice.
					this.friendsUpdatedDelegate = null; 
					this.friendsUpdateFailedDelegate = null;
					if(handler != null) { 
						handler(this, true);
					}
				}
			}

			// Was neither success case above, check for errors
			if(!success) {
				FriendsUpdateFailedDelegate handler = this.friendsUpdateFailedDelegate; // temp local handler to prevent callback double-invokation
				this.friendsUpdatedDelegate = null; 
				this.friendsUpdateFailedDelegate = null;
				if(handler != null) {
					handler(this);
				}

				if(errorCode != null) {
					switch(errorCode.Value) {
						// This return leaves isUpdatingFriendList, requestHandler and the cursor
						// as they are. No new update starts in the meantime, and a refetch resumes
						// from the same page.
						case 88:
							// Twitter rate limit exceeded
							// Update will be retried after a while
							return;
					}
				}
			}
			
			this.isUpdatingFriendList = false;
			this.requestHandler = null;
		}

		public void Poll() {
			if(this.requestHandler != null) {
				this.requestHandler.Poll();
			}
			
			var time = DateTime.UtcNow;
			bool requestTimedOut = TimeUtil.IsUpToDate(time, this.requestLastSent, pageRequestTimeout);

			// Start a page fetch to reset the timeout
			if(IsUpdatingFriendList() && !requestTimedOut) {
				this.FetchNextFriendPage(this.nextFetchFriendPageCursor);
			}

			// If enough time has passed, refetch the friends
			if(!IsUpdatingFriendList() && GetListAgeSeconds() > listGoesStaleAfter && !requestTimedOut) {
				this.StartUpdateFriends();
			}
		}

		public double GetListAgeSeconds() {
			double age = DateTime.UtcNow.Subtract(this.friendsLastUpdated).TotalSeconds;
			// Zero or negative ages count as maximally stale. For example, a friendsLastUpdated
			// later than the current time gives double.MaxValue and triggers a refetch.
			return age > 0 ? age : double.MaxValue; // avoid negative age due to floating point calculations
		}

		public void Save(string filepath) {
			try {
				var dictionary = new Dictionary<string, object>();
				dictionary["friends"] = friendsIdToName;
				// Creates the parent folder first so the write does not fail on a first save.
				// Failures are logged, not thrown.
				Directory.CreateDirectory(Path.GetDirectoryName(filepath));
				JSON.SaveToFile(filepath, dictionary);
			} catch(Exception e) {
				Debug.LogError("Could not save TwitterFriendManager: " + e);
			}
		}

		public static TwitterFriendManager Load(string filepath, User user) {
			string contents = null;
			try {
				if(!File.Exists(filepath)) {
					return null;
				}
				contents = File.ReadAllText(filepath);
				var dictionary = JSON.DeserializeString(contents);
				var friends = dictionary.GetRequiredValue<Dictionary<string, object>>("friends");
				var friendManager = new TwitterFriendManager(user);
				foreach(var entry in friends) {
					// A non-string value or a duplicate key throws, is caught below, and makes
					// Load return null.
					friendManager.friendsIdToName.Add(entry.Key, (string)entry.Value);
				}
				return friendManager;
			} catch(Exception e) {
				Debug.LogError("Could not load TwitterFriendManager:\n" + contents + "\nException: " + e);
				return null;
			}
		}

		public void LogFriends() {
			var builder = new StringBuilder();
			builder.Append("Twitter friends: " + this.friendsIdToName.Count + "\n");
			foreach(var friend in this.friendsIdToName) {
				builder.Append(friend.Value);
				builder.Append(" (" + friend.Key + ")\n");
			}
			Debug.Log(builder);
		}
	}
}
