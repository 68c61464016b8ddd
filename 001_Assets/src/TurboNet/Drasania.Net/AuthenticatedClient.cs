/*
 * Client bound to one user: every request goes through a handler built from that user's id and
 * password. Each public request method follows the same pattern. It packs its arguments into a
 * field dictionary, sends a named request, and turns the response into typed results in the
 * callback, or into a failure delegate call with the status and server message. The friend-manager
 * fields and followManager are assigned by the owner after construction and may stay null. The
 * friend managers supply ids for the friend leaderboard, and followManager supplies friend flags
 * and real names when leaderboards are built. SetHighscore can chain one or two blob uploads to
 * server-given URLs before reporting success.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;

namespace Drasania.Net
{
	public class AuthenticatedClient :
		Client
	{
		/// <summary>
		/// One entry of the "processedUsers" list returned by SetFollowing; any id the server omits
		/// is left null.
		/// </summary>
		public class ProcessedUser
		{
			public string userId { get; internal set; }

			public string facebookId { get; internal set; }

			public string twitterId { get; internal set; }

			public string gameCenterId { get; internal set; }

		}

		public delegate void RequestSucceededDelegate ();

		public AuthenticatedClient (String game,
			String gameVersion,
			String platform,
			String protocolVersion,
			User user)
		{
			// The handler created here carries the user's id and password, so every request this
			// class sends through it is made as that user.
			requestHandler = new TNRequestHandler (game,
				gameVersion,
				platform,
				protocolVersion,
				user.userId,
				user.password);

			// Kept for GetFriendLeaderboard, which adds the user's own ids, and for
			// MakeHighscoresFromResponse, which recognises the user's own row.
			this.user = user;
		}

		/// <summary>
		/// These managers may be left null; GetFriendLeaderboard then treats that network as having
		/// no friends.
		/// </summary>
		public FacebookFriendManager facebookFriendManager;
		public TwitterFriendManager twitterFriendManager;
		public DummyFriendManager gameCenterFriendManager;
		public DummyFriendManager googlePlayFriendManager;

		/// <summary>
		/// When this is null, no leaderboard row is marked as a friend and no real name is filled
		/// in.
		/// </summary>
		public FollowManager followManager;

		/// <summary>
		/// Gets the user that this client is authenticated as.
		/// </summary>
		/// <value>The user.</value>
		public User user { get; private set; }

		/// <summary>
		/// Queries the server to know whether the currently logged in user
		/// follows or not a given set of user ids.
		/// </summary>
		/// <param name="onSuccess">On success.</param>
		/// <param name="onFailed">On failed.</param>
		/// <param name="userIds">User identifiers.</param>
		public void IsFollowing (Action<Dictionary<String, Boolean>> onSuccess, Action<ResponseStatus, String> onFailed, params String[] userIds)
		{
			IDictionary<String, object> fields;
			{
				fields = new Dictionary<String, object> ();
				fields ["userIds"] = userIds;
			}

			requestHandler.SendRequest ("isfollowing",
				fields,
				delegate (IDictionary<String, object> responseData,
					Boolean success,
					ResponseStatus status) {
					if (!success) {
						onFailed (status, responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
					} else {
						try {
							// A missing "isFollowing" map yields an empty result. Each value is
							// cast straight to Boolean, so for example {"a": true, "b": false}
							// comes back unchanged, while a non-boolean value throws and the whole
							// call is reported through onFailed.
							var isFollowing = responseData.GetValue<Dictionary<String, object>> ("isFollowing", null);
					
							Dictionary<String, Boolean> results = new Dictionary<String, Boolean> ();
							if (isFollowing != null) {
								foreach (var key in isFollowing.Keys) {
									results [key] = (Boolean)isFollowing [key];
								}
							}
					
							// onSuccess runs inside the try, so an exception thrown by the
							// caller's own handler is also turned into an onFailed call.
							onSuccess (results);
						} catch (Exception e) {
							// The status passed here is the one from the otherwise successful
							// response, not a dedicated parse-error status.
							onFailed (status, e.Message); 
						}
					}


				}
			);
		}

		/// <summary>
		/// Change the follow status of a set of users.
		/// </summary>
		/// <param name="onSuccess">On success.</param>
		/// <param name="onFailed">On failed.</param>
		/// <param name="userIds">User identifiers.</param>
		public void SetFollowing (Action<List<ProcessedUser>> onSuccess, Action<ResponseStatus, String> onFailed, params String[] userIds)
		{
			IDictionary<String, object> fields;
			{
				fields = new Dictionary<String, object> ();
				fields ["userIds"] = userIds;
			}

			requestHandler.SendRequest ("setfollowing",
				fields,
				delegate (IDictionary<String, object> responseData,
					Boolean success,
					ResponseStatus status) {
					if (!success) {
						onFailed (status, responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
					} else {
						List<ProcessedUser> results = new List<ProcessedUser> ();
						try {
							var processedUsers = responseData.GetValue<List<object>> ("processedUsers", null);
							if (processedUsers != null) {
								foreach (var processedUser in processedUsers) {
									// Each list element must be a Dictionary<String, object>; any
									// other type throws, the partly built list is dropped, and
									// onFailed is called instead.
									var rawProcessedUser = (Dictionary<String, object>)processedUser;
									ProcessedUser processedUserObject = new ProcessedUser () {
										userId = rawProcessedUser.GetValue<String> ("userId", null),
										facebookId = rawProcessedUser.GetValue<String> ("facebookId", null),
										twitterId = rawProcessedUser.GetValue<String> ("twitterId", null),
										gameCenterId = rawProcessedUser.GetValue<String> ("gameCenterId", null)
									};
									results.Add (processedUserObject);

								}
							}
					
							onSuccess (results);
						} catch (Exception e) {
							onFailed (status, e.Message); 
						}
					}


				}
			);
		}

		/// <summary>
		/// Set the user with the given userId as unfollowed so that the FollowPoller stops
		/// querying for follow status.
		/// </summary>
		/// <param name="userId">User identifier.</param>
		/// <param name="onSuccess">On success.</param>
		/// <param name="onFailed">On failed.</param>
		public void SetUnfollowed (String userId,
			Action onSuccess,
			Action<ResponseStatus,
		String> onFailed)
		{
			IDictionary<String, object> fields;
			{
				fields = new Dictionary<String, object> ();
				fields ["userId"] = userId;
			}

			// Sends only one user id, unlike the follow-status calls that accept several.
			requestHandler.SendRequest ("setunfollowed",
				fields,
				delegate (IDictionary<String, object> responseData,
					Boolean success,
					ResponseStatus status) {
					if (!success) {
						onFailed (status, responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
					} else {
						onSuccess ();
					}
				}
			);
		}

		public delegate void UserDataResponseDelegate (Dictionary<String, String> data);

		public void SetUserData (Dictionary<String, String> data,
			Dictionary<String, Boolean> isPublic,
			RequestSucceededDelegate onSuccess,
			RequestFailedDelegate onFail)
		{
			IDictionary<String, object> fields;
			{
				fields = new Dictionary<String, object> ();
				// The two maps are sent side by side and are expected to share keys: the stored
				// value and its public flag per key.
				fields ["data"] = data;
				fields ["isPublic"] = isPublic;
			}

			requestHandler.SendRequest ("setuserdata",
				fields,
				delegate (IDictionary<String, object> responseData,
					Boolean success,
					ResponseStatus status) {
					if (!success) {
						onFail (status, responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
					} else {
						onSuccess ();
					}
				}
			);
		}

		public void SetUserData (RequestSucceededDelegate onSuccess, RequestFailedDelegate onFail, params Synchronizable[] synchronizables)
		{
			var data = new Dictionary<String, String> ();
			var isPublic = new Dictionary<String, Boolean> ();

			foreach (var synchronizable in synchronizables) {
				// Each synchronizable is stored as a JSON string under its identifier. If two
				// share an identifier, the later one wins in both maps, and an empty call sends
				// two empty maps.
				data [synchronizable.identifier] = JSON.Serialize (synchronizable.AsDictionary ());
				isPublic [synchronizable.identifier] = synchronizable.isPublic;
			}

			SetUserData (data, isPublic, onSuccess, onFail);
		}

		public void GetUserData (Action<Synchronizable[]> onSuccess, Action<ResponseStatus, String> onFail, params Synchronizable[] synchronizables)
		{
			// Passes a null userId, which the other overload sends as-is in the "userId" field.
			GetUserData (null, onSuccess, onFail, synchronizables);
		}

		public void GetUserData (String userId, Action<Synchronizable[]> onSuccess, Action<ResponseStatus, String> onFail, params Synchronizable[] synchronizables)
		{
			IDictionary<String, object> fields;
			{
				fields = new Dictionary<String, object> ();
				fields ["keys"] = synchronizables.Select (s => s.identifier).ToList ();
				fields ["userId"] = userId;
			}

			requestHandler.SendRequest ("getuserdata",
				fields,
				delegate (IDictionary<String, object> responseData,
					Boolean success,
					ResponseStatus status) {
					if (!success) {
						onFail (status, responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
					} else {
						try {
							// If "data" is missing or of the wrong type, the exception is only
							// logged and onSuccess still runs with the synchronizables untouched.
							var data = responseData.GetRequiredValue<IDictionary<String, object>> ("data");

							foreach (var synchronizable in synchronizables) {
								// Keys the server did not return leave their synchronizable
								// unchanged. A synchronizable whose JSON fails to load is logged
								// and skipped without stopping the rest.
								if (data.ContainsKey (synchronizable.identifier)) {
									var json = data.GetRequiredValue<String> (synchronizable.identifier);

									try {
										synchronizable.FromDictionary (JSON.DeserializeString (json));
									} catch (Exception e) {
										Debug.LogError ("Failed to read synchronizable " + synchronizable.identifier + " from JSON:\n" + json);
										Debug.LogException (e);
									}
								}
							}
						} catch (Exception e) {
							Debug.LogException (e);
						}

						// Called on every successful response, even if nothing was loaded, with
						// the same array the caller passed in, now updated in place.
						onSuccess (synchronizables);
					}
				}
			);
		}

		public void GetUserData (List<String> keys, UserDataResponseDelegate onSuccess, RequestFailedDelegate onFail)
		{
			IDictionary<String, object> fields;
			{
				fields = new Dictionary<String, object> ();
				fields ["keys"] = keys;
			}

			requestHandler.SendRequest ("getuserdata",
				fields,
				delegate (IDictionary<String, object> responseData,
					Boolean success,
					ResponseStatus status) {
					if (!success) {
						onFail (status, responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
					} else {
						var data = new Dictionary<String, String> ();
						
						try {
							// A missing "data" key throws from the indexer and is only logged. A
							// value that is not exactly a Dictionary<String, object> makes the
							// "as" cast yield null. In both cases the caller receives an empty
							// map.
							var d = responseData ["data"] as Dictionary<String, object>;
							if (d != null) {
								foreach (var kvp in d) {
									// Values are flattened to strings, and null becomes the empty
									// string. Keys come from a dictionary, so Add cannot hit a
									// duplicate.
									data.Add (kvp.Key, (kvp.Value ?? String.Empty).ToString ());
								}
							}
						} catch (Exception e) {
							Debug.LogException (e);
						}
						
						onSuccess (data);
					}
				}
			);
		}

		public void UpdateUser (String username, Action onSuccess, Action<ResponseStatus, String> onFail)
		{
			IDictionary<String, object> fields;
			{
				fields = new Dictionary<String, object> ();
				fields ["username"] = username;
			}

			requestHandler.SendRequest ("updateuser",
				fields,
				delegate (IDictionary<String, object> responseData,
					Boolean success,
					ResponseStatus status) {
					if (!success) {
						onFail (status, responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
					} else {
						onSuccess ();
					}
				}
			);
		}

		public void GetFriendLeaderboard (
			String boardId,
			FriendLeaderboardResponseDelegate onSuccess,
			RequestFailedDelegate onFail)
		{
			// The friend managers are asked for ids at call time, so the request reflects whatever
			// friend lists they hold right now.
			IList<String> facebookIds = (facebookFriendManager != null) ? facebookFriendManager.GetFriendIds() : null;
			IList<String> twitterIds = (twitterFriendManager != null) ? twitterFriendManager.GetFriendIds() : null;
			IList<String> gameCenterIds = (gameCenterFriendManager != null) ? gameCenterFriendManager.GetFriendIds() : null;
			IList<String> googlePlayIds = (googlePlayFriendManager != null) ? googlePlayFriendManager.GetFriendIds() : null;

			// Each null list is replaced by an empty one so all four lists are always passed on.
			if (facebookIds == null) 
				facebookIds = new List<String> ();
			if (twitterIds == null) 
				twitterIds = new List<String> ();
			if (gameCenterIds == null) 
				gameCenterIds = new List<String> ();
			if (googlePlayIds == null) 
				googlePlayIds = new List<String> ();

			// The user's own id on each network they are logged into is appended, so their own
			// score is ranked among friends. For example, two Facebook friends plus a Facebook
			// login sends three Facebook ids.
			if (user.IsLoggedIn<FacebookCredentials> ())
				facebookIds.Add (user.GetCredentials<FacebookCredentials> ().facebookId);
			if (user.IsLoggedIn<TwitterCredentials> ())
				twitterIds.Add (user.GetCredentials<TwitterCredentials> ().twitterId);
			if (user.IsLoggedIn<GameCenterCredentials> ())
				gameCenterIds.Add (user.GetCredentials<GameCenterCredentials> ().playerId);
			if (user.IsLoggedIn<GooglePlayCredentials> ())
				googlePlayIds.Add (user.GetCredentials<GooglePlayCredentials> ().playerId);

			GetFriendLeaderboard (boardId, facebookIds, twitterIds, gameCenterIds, googlePlayIds, onSuccess, onFail);
		}

		public void SetHighscore (
			IList<String> boardIds,
			IList<String> boardNames,
			long score,
			long? secondaryScore,
			IList<String> passedUserIds,
			IList<String> playedUserIds,
			Dictionary<String, String> properties,
			byte[] blobData,
			String uuid,
			RequestSucceededDelegate onSuccess,
			RequestFailedDelegate onFail,
			RequestSucceededDelegate onInvalidated = null)
		{
			// Logs each board name before sending.
			foreach (var boardName in boardNames) {
				UnityEngine.Debug.Log("    ___________________ " + boardName);
			}

			// iOS dosn't handle empty lists well
			if (passedUserIds != null && passedUserIds.Count == 0) {
				// Setting the list to null means the "passedUserIds" field is left out of the
				// request entirely. An empty playedUserIds list is still sent.
				passedUserIds = null;
			}
			
			IDictionary<String, object> input;
			{
				input = new Dictionary<String, object> ();
				input ["boardId"] = boardIds;
				input ["boardName"] = boardNames;
				input ["score"] = score;
				if (secondaryScore.HasValue) {
					input ["secondaryScore"] = secondaryScore;
				}
				if (passedUserIds != null) {
					input ["passedUserIds"] = passedUserIds;
				}
				if (playedUserIds != null) {
					// The played user ids go out under the singular key "playedUserId".
					input ["playedUserId"] = playedUserIds;
				}
				if (properties != null) {
					input ["properties"] = properties;
				}
				input ["uploaded"] = false;
				input ["UUID"] = uuid;
				// Tells the server whether a blob upload will follow this request.
				input ["blobless"] = blobData == null;
			}

			requestHandler.SendRequest ("sethighscore",
				input,
				delegate (IDictionary<String, object> responseData,
					Boolean success,
					ResponseStatus status) {
					if (!success) {
						onFail (status, responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
					} else {
						// When the server marks the score invalid, no upload happens;
						// onInvalidated runs if supplied, otherwise the call counts as a plain
						// success.
						var invalid = responseData.GetRequiredValue<Boolean> ("invalid");
						if (invalid) {							
							Debug.LogWarning ("This highscore has been invalidated, probably deleted by server admins. BoardIds=" + ArrayUtil.ToString (boardIds));
							if (onInvalidated != null) {
								onInvalidated ();
							} else {
								onSuccess ();
							}
						} else if (blobData == null) {
							onSuccess ();
						} else {
							var url = responseData.GetValue<String> ("uploadUrl", null);
							var urls = new List<String> ();
							// A "uploadUrls" list, when present, takes precedence over the single
							// "uploadUrl" value. An empty "uploadUrls" list makes Count zero, so
							// success is reported without any upload.
							if (responseData.ContainsKey ("uploadUrls")) {
								urls = new List<String> (
									responseData.GetValue<IList<object>> ("uploadUrls", null)
										.Cast<String> ()
								);
							} else {
								urls.Add (url);
							}
							if (urls.Count > 0) {							
								input ["uploaded"] = true;
								
								// With exactly two URLs, the blob goes to the first and then, only
								// if that succeeds, to the second; a failure at either step ends
								// the chain in onFail. Any other count, such as 1 or 3, uploads to
								// urls[0] only.
								if (urls.Count == 2) {
									// The URL itself is passed as the request target, together
									// with the same fields, the field name "blob" and the raw
									// bytes.
									requestHandler.SendRequest (urls [0],
										input,
										delegate (IDictionary<String, object> uploadResponseData,
											Boolean uploadSuccess,
											ResponseStatus uploadStatus) {
											if (!uploadSuccess) {												
												onFail (uploadStatus, uploadResponseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
												// Logged after onFail has already been called, so it
												// also fires if the failure callback returned
												// normally.
												UnityEngine.Debug.LogError ("UpLoadErro = " + uploadResponseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
											} else {
												requestHandler.SendRequest (
													urls [1],
													input,
													delegate(
														IDictionary<String, object> secondUploadResponseData,
														Boolean secondUploadSuccess,
														ResponseStatus secondUploadStatus) {
													if (!secondUploadSuccess) {												
														onFail (secondUploadStatus, secondUploadResponseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
													} else {
														onSuccess ();
													}
													},
													"blob",
													blobData);
											}
										},
									"blob",
									blobData);
								} else {
									requestHandler.SendRequest (urls [0],
										input,
										delegate (IDictionary<String, object> uploadResponseData,
											Boolean uploadSuccess,
											ResponseStatus uploadStatus) {
											if (!uploadSuccess) {
												onFail (uploadStatus, uploadResponseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
											} else {
												onSuccess ();
											}
										},
										"blob",
										blobData);	
								}
							} else {
								onSuccess ();
							}			
						}
					}
				}
			);
		}

		/// <summary>
		/// Builds the leaderboard as the base class does, then resets every row's display name and
		/// friend flag.
		/// </summary>
		override protected Leaderboard MakeHighscoresFromResponse (
			String boardId,
			IDictionary<String, object> dictionary,
			String key,
			String cursor = null)
		{
			Leaderboard result = base.MakeHighscoresFromResponse (boardId, dictionary, key, cursor);

			foreach (var highscore in result) {

				highscore.name = null;
				// Without a followManager, every row stays unnamed and not a friend. Otherwise the
				// manager decides friendship from the row's Facebook id, Twitter id or handle, and
				// may write a real name through the ref argument.
				highscore.isFriend = followManager != null && followManager.SetRealNameIfFriend (highscore.facebookId, highscore.twitterId, highscore.twitterHandle, ref highscore.name);

				// The current user's own row is never shown as a friend and is named after the
				// user, or "You" when the user has no name.
				if (highscore.userId == user.userId) {
					highscore.name = user.name != null ? user.name : "You";
					highscore.isFriend = false;

				}




			
			}
			
			return result;
		}
		
		public IList<Rival> GetRivals (String boardId, Int32 limit, Action<IList<Rival>> onSuccess, Action<ResponseStatus, String> onFailed)
		{				
			// Returns whatever Rival.GetRivals returns, passing this client so the lookup is made
			// as the authenticated user.
			return Rival.GetRivals (this, boardId, limit, onSuccess, onFailed);
		}
	}
}
