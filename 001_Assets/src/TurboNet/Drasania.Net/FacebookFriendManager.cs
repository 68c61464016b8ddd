/*
 * Holds the player's Facebook friends as a map from Facebook id to name. The map comes from the
 * Graph path "me/friends", read with the token of the user's FacebookCredentials, or from a file
 * that Save wrote. StartUpdateFacebookFriends runs at most one fetch at a time and collects the
 * callers' handlers. FetchFriendsFinished parses the answer, replaces the map and calls each
 * collected handler once. Answers arrive through Poll, which drives the request handler while a
 * fetch is under way. A token the Graph API refuses is passed to the listener.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Drasania.Net
{
	/// <summary>
	/// The player's Facebook friends (id and name), fetched from the Graph API with the user's Facebook token.
	/// </summary>
	public class FacebookFriendManager :
		Pollable
	{
		public delegate void FriendsUpdatedDelegate (FacebookFriendManager theFriendManager, Boolean friendsChanged);
		public delegate void FriendsUpdateFailedDelegate (FacebookFriendManager theFriendManager);
		public delegate void InvalidAccessTokenListener (FacebookCredentials credentials);

		readonly User user;
		readonly InvalidAccessTokenListener invalidAccessTokenListener;
		/// <summary>
		/// Replaced as a whole after each successful fetch, and never edited in place.
		/// </summary>
		Dictionary<String, String> friendsIdToName = new Dictionary<String, String> ();
		/// <summary>
		/// False until a fetch succeeds, so a list read back by Load stays incomplete until then.
		/// </summary>
		Boolean isFriendListComplete;
		/// <summary>
		/// Non-null only while a fetch is under way, which makes it the busy flag; each fetch gets
		/// a new handler built with the current token.
		/// </summary>
		FBGraphRequestHandler requestHandler;
		FriendsUpdatedDelegate friendsUpdatedDelegate;
		FriendsUpdateFailedDelegate friendsUpdateFailedDelegate;

		public FacebookFriendManager (User user, InvalidAccessTokenListener invalidAccessTokenListener)
		{
			this.user = user;
			this.invalidAccessTokenListener = invalidAccessTokenListener;
			// MinValue means the list has never been fetched.
			friendsLastUpdated = DateTime.MinValue;
		}

		public DateTime friendsLastUpdated { get; private set; }

		/// <summary>
		/// Fetches the friend list unless a fetch is under way; every caller's handlers hear the end of it.
		/// </summary>
		public void StartUpdateFacebookFriends (FriendsUpdatedDelegate onSuccess, FriendsUpdateFailedDelegate onFail)
		{
			// Handlers are added even when no fetch can start (no Facebook login) or one is
			// already running; they then wait for the next fetch that finishes.
			friendsUpdatedDelegate += onSuccess;
			friendsUpdateFailedDelegate += onFail;

			if (requestHandler == null && user.IsLoggedIn<FacebookCredentials> ()) {
				requestHandler = new FBGraphRequestHandler (user.GetCredentials<FacebookCredentials> ().accessToken);
				requestHandler.SendRequest ("me/friends", FetchFriendsFinished);
			}
		}

		void FetchFriendsFinished (IDictionary<String, object> responseData, Boolean success, Boolean validAccessToken)
		{
			// Cleared first, so a handler that is called below may start a new fetch.
			requestHandler = null;
			var friends = new Dictionary<String, String> ();
			if (success) {
				try {
					// Each entry must be a dictionary with an "id", and a missing "name" gives
					// null. Any parse error turns the whole answer into a failure and keeps the
					// old map.
					foreach (IDictionary<String, object> friend in responseData.GetRequiredValue<List<object>> ("data")) {
						friends [friend.GetRequiredValue<String> ("id")] = friend.GetValue<String> ("name", null);
					}
				} catch (Exception e) {
					Debug.LogException (e);
					success = false;
				}
			}

			// The handlers are taken and cleared before any is called, so handlers added during
			// the callbacks wait for the next fetch.
			var updated = friendsUpdatedDelegate;
			var failed = friendsUpdateFailedDelegate;
			friendsUpdatedDelegate = null;
			friendsUpdateFailedDelegate = null;
			if (success) {
				// Counts as changed when the list was not complete before or the sorted pairs
				// differ. For example, the same friends in another order is no change, while one
				// renamed friend is a change.
				Boolean friendsChanged = !isFriendListComplete || !friends.OrderBy (f => f.Key).SequenceEqual (friendsIdToName.OrderBy (f => f.Key));
				friendsIdToName = friends;
				isFriendListComplete = true;
				friendsLastUpdated = DateTime.UtcNow;
				if (updated != null) {
					updated (this, friendsChanged);
				}
			} else {
				Debug.LogWarning ("Could not fetch the Facebook friends: " + FBGraphRequestHandler.GetErrorMessage (responseData));
				// validAccessToken is false when the Graph API answered 400 or 401; the listener
				// then gets the user's current Facebook credentials.
				if (!validAccessToken && invalidAccessTokenListener != null) {
					invalidAccessTokenListener (user.GetCredentials<FacebookCredentials> ());
				}
				if (failed != null) {
					failed (this);
				}
			}
		}

		public Boolean IsFriendListComplete ()
		{
			return isFriendListComplete;
		}

		public Boolean IsFriend (String facebookId)
		{
			return friendsIdToName.ContainsKey (facebookId);
		}

		public String GetFriendName (String facebookId)
		{
			String name;
			return friendsIdToName.TryGetValue (facebookId, out name) ? name : null;
		}

		public IList<String> GetFriendIds ()
		{
			// A copy, so callers cannot change the map.
			return new List<String> (friendsIdToName.Keys);
		}

		public void LogFriends ()
		{
			var builder = new StringBuilder ();
			builder.Append ("Facebook friends: " + friendsIdToName.Count + "\n");
			foreach (var friend in friendsIdToName) {
				builder.Append (friend.Value + " (" + friend.Key + ")\n");
			}
			Debug.Log (builder);
		}

		/// <summary>Writes the friend list to the file Load reads it from at the next start.</summary>
		public void Save (String filepath)
		{
			Directory.CreateDirectory (Path.GetDirectoryName (filepath));
			JSON.SaveToFile (filepath, new Dictionary<String, object> { { "friends", friendsIdToName } });
		}

		/// <summary>The friend list Save wrote, or null when there is none; a fetch still makes it complete.</summary>
		public static FacebookFriendManager Load (String filepath, User user, InvalidAccessTokenListener invalidAccessTokenListener)
		{
			if (!File.Exists (filepath)) {
				return null;
			}
			var friendManager = new FacebookFriendManager (user, invalidAccessTokenListener);
			// "friends" is required, and each value is cast to a string.
			foreach (var friend in JSON.LoadFromFile (filepath).GetRequiredValue<Dictionary<String, object>> ("friends")) {
				friendManager.friendsIdToName [friend.Key] = (String)friend.Value;
			}
			return friendManager;
		}

		public void Poll ()
		{
			// When idle there is no request handler and nothing to poll.
			if (requestHandler != null) {
				requestHandler.Poll ();
			}
		}
	}
}
