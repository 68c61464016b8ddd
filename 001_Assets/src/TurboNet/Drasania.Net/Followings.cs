/*
 * Loads the users that the given user follows, page by page, through "getfollowing". Pages collect
 * in a staging list that replaces followedUsers only after the last page, so readers see either
 * the previous complete list or the new one. Refresh starts a run with a fresh authenticated
 * client, and each successful response requests the next cursor. A network error schedules a
 * resend of the same cursor, and any other failure or malformed response aborts the run. The owner
 * must call Poll regularly, since it both drives the client and issues retries.
 */
using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	public class Followings
	{
		public class FollowedUser
		{
			public string userId;
			public string name;
			public string username;
			public string facebookId;
			public string twitterId;
			public string twitterHandle;
			public string gender;
			public long level;
			public double experienceProgress;
		}

		

        /// <summary>
        /// A WWW_ERROR waits this many seconds before the same page is sent again.
        /// </summary>
        const float retrySeconds = 3.0f;
        const int pageSize = 50;

		public User user;
        AuthenticatedClient client;
		List<FollowedUser> newFollowedUsers;
        bool retryRequest;
        DateTime lastRetry = DateTime.MinValue;
        /// <summary>
        /// Cursor of the page now being requested, kept so a retry resends the same page. It is
        /// null for the first page.
        /// </summary>
        string nextPageCursor;
        
		FollowManager followManager;

		public List<FollowedUser> followedUsers = new List<FollowedUser>();

		public bool isLoaded { get; private set; }
		public bool isRefreshing { get; private set; }

		/// <summary>
		/// followedUsers starts empty and isLoaded stays false until the first run completes.
		/// </summary>
		public Followings(User user, FollowManager followManager, string filepath)
		{
            this.user = user;
			this.followManager = followManager;

			isRefreshing = false;
			isLoaded = false;
		}

		/// <summary>
		/// Linear search that returns the first match, or null when the userId is absent.
		/// </summary>
		public FollowedUser GetUser(string userId)
		{
			for(int i = 0; i < followedUsers.Count; ++i)
			{
				if(followedUsers[i].userId == userId)
					return followedUsers[i];
			}
			return null;
		}

		


		public void Refresh()
		{
			// A call made while a run is in progress is ignored rather than restarting it.
			if (isRefreshing) 
				return;

			newFollowedUsers = new List<FollowedUser>();
            client = TurboNet.instance.InstantiateAuthenticatedClient(user);
			
			RequestNextPage(null);
			isRefreshing = true;
		}

		void RequestNextPage(string cursor)
		{
			nextPageCursor = cursor;

            Dictionary<string, object> args = new Dictionary<string, object>();
			args["pageSize"] = pageSize;
            // The first page sends the "cursor" key with a null value.
            args["cursor"] = cursor;
            
			client.SendRequest("getfollowing", args, 
				delegate(IDictionary<string, object> responseData, bool success, ResponseStatus status) {
					if(success) {
						try {
							var users = responseData.GetRequiredValue<List<object>>("followedUsers");

							string newNextPageCursor = responseData.GetValue<string>("nextPageCursor", null);


							for(int i = 0; i < users.Count; ++i)
							{
								Dictionary<string, object> columns = users[i] as Dictionary<string, object>;
								
								
								FollowedUser followedUser = new FollowedUser();
								followedUser.userId = columns.GetRequiredValue<string>("userId");
								followedUser.name = columns.GetValue<string>("name", null);
								followedUser.username = columns.GetValue<string>("username", null);
								followedUser.facebookId = columns.GetValue<string>("facebookId", null);
								followedUser.twitterId = columns.GetValue<string>("twitterId", null);
								followedUser.twitterHandle = columns.GetValue<string>("twitterHandle", null);
								followedUser.gender = columns.GetValue<string>("gender", null);
								followedUser.level = columns.GetRequiredValue<long>("level");
								followedUser.experienceProgress = columns.GetRequiredValue<double>("experienceProgress");

								// Users without a username are dropped only after parsing. A
								// missing userId, level or experienceProgress on such an entry
								// still throws and aborts the whole run.
								if(followedUser.username == null)
								{
									continue;
								}
								// name is passed by ref so followManager can replace the display
								// name in place.
								followManager.SetRealNameIfFriend(followedUser.facebookId, followedUser.twitterId, followedUser.twitterHandle, ref followedUser.name);

								newFollowedUsers.Add(followedUser);

							}				

							// A null cursor marks the last page, and only then does the staged
							// list become visible.
							if(newNextPageCursor == null) {
								followedUsers = newFollowedUsers;
								newFollowedUsers = null;
								isLoaded = true;
								isRefreshing = false;
							}
							else
							{
								RequestNextPage(newNextPageCursor); 
							}					
						}
						catch(Exception e) {
							UnityEngine.Debug.LogException(e);
							// A parse failure leaves followedUsers and isLoaded as they were
							// before the run.
							UnityEngine.Debug.LogError("Failed to read response from \"getfollowing\":\n" + JSON.Serialize(responseData));
							AbortRefresh();
						}
					}
                    else if(status == ResponseStatus.WWW_ERROR) {
                        // isRefreshing stays true while waiting, so Refresh calls are ignored
                        // until the retry completes or aborts.
                        lastRetry = DateTime.UtcNow;
                        retryRequest = true;
                    }
                    else {
						AbortRefresh();
					}
            });
		}
		
		public void Poll() 
		{
            if (client != null) {
                // The flag is cleared before resending, so one error produces exactly one resend
                // of nextPageCursor.
                if (retryRequest && !TimeUtil.IsUpToDate(DateTime.UtcNow, lastRetry, retrySeconds)) {
                    retryRequest = false;
                    RequestNextPage(nextPageCursor);
                }
                client.Poll();
            }
		}

		void AbortRefresh() 
		{
			// Dropping the client makes Poll a no-op until the next Refresh.
			client = null;
			isRefreshing = false;
			newFollowedUsers = null;
		}
	}
}
