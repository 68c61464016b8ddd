/*
 * Sends requests to TurboNet through one TNRequestHandler and turns the answers into leaderboards
 * and user records for the caller's callbacks. Each request names a servlet and sends a dictionary
 * of fields. The handler's callback brings the answer with a success flag, and a failure goes to
 * the fail callback with the server's "errorMessage" or a placeholder text. Poll passes straight
 * to the handler's Poll, as in the other Pollable types here. The protected constructor leaves
 * requestHandler null, so a subclass must set it before making any request.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Drasania.Net
{
	/// <summary>
	/// Requests to TurboNet that need no login: leaderboards and public user records.
	/// AuthenticatedClient adds those made as a logged-in user.
	/// </summary>
	public class Client :
		Pollable
	{
		public delegate void RequestFailedDelegate (ResponseStatus status, String errorMessage);

		public delegate void FriendLeaderboardResponseDelegate (Leaderboard leaderboard);

		public class UserData
		{
			public String userId { get; internal set; }

			public String username { get; internal set; }

			public String facebookId { get; internal set; }

			public String twitterId { get; internal set; }
		}

		/// <summary>
		/// Every request of this client goes through this one handler; it is protected so that
		/// subclasses can set their own.
		/// </summary>
		protected TNRequestHandler requestHandler;

		/// <summary>For subclasses that make their own request handler.</summary>
		protected Client ()
		{
		}

		public Client (String game, String gameVersion, String platform, String protocolVersion)
		{
			requestHandler = new TNRequestHandler (game, gameVersion, platform, protocolVersion, null, null);
		}

		public void SendRequest (String servletPath, IDictionary<String, object> data, TNRequestHandler.TNResponseDelegate onResponse)
		{
			requestHandler.SendRequest (servletPath, data, onResponse);
		}

		/// <summary>The board's scores of the users known by one of the given provider ids.</summary>
		public void GetFriendLeaderboard (
			String boardId,
			IList<String> facebookIds,
			IList<String> twitterIds,
			IList<String> gameCenterIds,
			IList<String> googlePlayIds,
			FriendLeaderboardResponseDelegate onSuccess,
			RequestFailedDelegate onFail)
		{
			IDictionary<String, object> fields = new Dictionary<String, object> ();
			fields ["boardId"] = boardId;
			// A missing provider list is sent as an empty list, so each of the four id fields is
			// always a list.
			fields ["facebookIds"] = facebookIds ?? new List<String> ();
			fields ["twitterIds"] = twitterIds ?? new List<String> ();
			fields ["gameCenterIds"] = gameCenterIds ?? new List<String> ();
			fields ["googlePlayIds"] = googlePlayIds ?? new List<String> ();
			SendLeaderboardRequest ("getfriendleaderboard", boardId, fields, onSuccess, onFail);
		}

		/// <summary>The board's scores of the caller and the users the caller follows.</summary>
		public void GetFollowingLeaderboard (String boardId, FriendLeaderboardResponseDelegate onSuccess, RequestFailedDelegate onFail)
		{
			IDictionary<String, object> fields = new Dictionary<String, object> ();
			fields ["boardId"] = boardId;
			SendLeaderboardRequest ("getfollowingleaderboard", boardId, fields, onSuccess, onFail);
		}

		/// <summary>A page of the board's world leaderboard; a null cursor asks for the first page.</summary>
		public void GetLeaderboard (String boardId, FriendLeaderboardResponseDelegate onSuccess, RequestFailedDelegate onFail, String cursor = null)
		{
			IDictionary<String, object> fields = new Dictionary<String, object> ();
			fields ["boardId"] = boardId;
			// The key is sent even when cursor is null; a null cursor asks for the first page.
			fields ["cursor"] = cursor;
			SendLeaderboardRequest ("getleaderboard", boardId, fields, onSuccess, onFail);
		}

		/// <summary>
		/// All three leaderboard requests end up here. boardId is already in the fields and is
		/// passed again only to name the Leaderboard that gets built.
		/// </summary>
		void SendLeaderboardRequest (String servletPath, String boardId, IDictionary<String, object> fields, FriendLeaderboardResponseDelegate onSuccess, RequestFailedDelegate onFail)
		{
			requestHandler.SendRequest (servletPath,
				fields,
				delegate (IDictionary<String, object> responseData, Boolean success, ResponseStatus status) {
					if (!success) {
						// A failed request is reported with the server's message and builds no
						// leaderboard.
						onFail (status, responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
						return;
					}
					Leaderboard leaderboard;
					try {
						// The next page's cursor comes from the answer's "cursor", or null when
						// the answer has none. A missing list or score, or a record that is not a
						// dictionary, throws here.
						leaderboard = MakeHighscoresFromResponse (boardId, responseData, "highscores", responseData.GetValue<String> ("cursor", null));
					} catch (Exception e) {
						Debug.LogException (e);
						// A malformed answer is logged and reported as INVALID_RESPONSE, so
						// onSuccess only ever gets a fully built board.
						onFail (ResponseStatus.INVALID_RESPONSE, e.Message);
						return;
					}
					onSuccess (leaderboard);
				});
		}

		/// <summary>
		/// The leaderboard of the highscore records under key; cursor is the server's cursor of the next page (null at the end).
		/// </summary>
		protected virtual Leaderboard MakeHighscoresFromResponse (String boardId, IDictionary<String, object> dictionary, String key, String cursor = null)
		{
			// The board is stamped with the time it was built, in UTC.
			var leaderboard = new Leaderboard (boardId, cursor, DateTime.UtcNow);
			// Each record must be a dictionary. Only "userId" and "score" are required, and every
			// other field defaults to null.
			foreach (var record in dictionary.GetRequiredValue<List<object>> (key)) {
				var highscore = (IDictionary<String, object>)record;
				leaderboard.AddScore (new Highscore (
					highscore.GetRequiredValue<String> ("userId"),
					highscore.GetValue<String> ("facebookId", null),
					highscore.GetValue<String> ("twitterId", null),
					highscore.GetValue<String> ("twitterHandle", null),
					highscore.GetValue<String> ("name", null),
					highscore.GetValue<String> ("username", null),
					highscore.GetRequiredValue<long> ("score"),
					highscore.GetValue<long?> ("secondaryScore", null)));
			}
			return leaderboard;
		}

		/// <summary>The public record of a user, found by userId or else by username.</summary>
		public void GetUser (String userId, String username, Action<UserData> onSuccess, Action<ResponseStatus, String> onFailed)
		{
			IDictionary<String, object> fields = new Dictionary<String, object> ();
			// When both ids are given, userId wins and username is not sent.
			if (userId != null) {
				fields ["userId"] = userId;
			} else {
				fields ["username"] = username;
			}

			requestHandler.SendRequest ("getuser",
				fields,
				delegate (IDictionary<String, object> responseData, Boolean success, ResponseStatus status) {
					if (!success) {
						onFailed (status, responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
						return;
					}
					UserData userData;
					try {
						userData = new UserData {
							userId = responseData.GetRequiredValue<String> ("userId"),
							username = responseData.GetValue<String> ("username", null),
							facebookId = responseData.GetValue<String> ("facebookId", null),
							twitterId = responseData.GetValue<String> ("twitterId", null)
						};
					} catch (Exception e) {
						// Unlike the leaderboard requests, a malformed answer here is reported
						// without being logged.
						onFailed (ResponseStatus.INVALID_RESPONSE, e.Message);
						return;
					}
					onSuccess (userData);
				});
		}

		public void Poll ()
		{
			requestHandler.Poll ();
		}
	}
}
