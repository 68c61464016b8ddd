/*
 * Keeps the game's single TurboNet connection, kept across scene loads. Init builds an anonymous
 * request handler and the user-independent managers, then restores the user saved in user.json and
 * restarts the provider logins it holds credentials for. ConnectUser rebuilds the per-user
 * managers (leaderboards, followings, jam, challenges) around a user, and DisconnectUser drops
 * them and deletes the saved files. Update polls every live manager each frame, so their requests
 * and callbacks advance only while this object runs. Local scores are written to disk before each
 * user change and on pause or quit.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Drasania.Net;
using UnityEngine;

/// <summary>
/// The game's TurboNet account and everything that hangs on it: the connected user (kept in a file between
/// runs), the friend lists of the providers, follows, leaderboards, jam and events. Polls them every frame.
/// </summary>
public class TurboNet : MonoSingleton<TurboNet>
{
	/// <summary>
	/// Passed to every request handler and client built here.
	/// </summary>
	const string protocolVersion = "0.6";

	FailureSolver failureSolver = new FailureSolver();

	TwitterFriendManager twitterFriendManager;

	DummyFriendManager googlePlayFriendManager;

	/// <summary>
	/// Carries no user id or password; used for the events, the username check and the power-user
	/// notification.
	/// </summary>
	TNRequestHandler requestHandler;

	GooglePlayAutoLogin googlePlayAutoLogin;

	TwitterAutoLogin twitterAutoLogin;

	public string game { get; private set; }

	public string gameVersion { get; private set; }

	public string platform { get; private set; }

	public string facebookAppId { get; private set; }

	public User user { get; private set; }

	public FacebookFriendManager facebookFriendManager { get; private set; }

	public FollowManager followManager { get; private set; }

	public Followings followings { get; private set; }

	public EventManager eventManager { get; private set; }

	public JamManager jamManager { get; private set; }

	public LeaderboardManager leaderboardManager { get; private set; }

	public TrackChecker trackChecker { get; private set; }

	public ChallengeManager challengeManager { get; private set; }

	/// <summary>A power user's notification waiting to be sent (set by the Twitter auto login).</summary>
	public PowerUserNotification powerUserNotification { get; set; }

	static string userPath { get { return Paths.Combine(Paths.DocumentsPath, "TurboNet", "user.json"); } }

	static string twitterFriendsPath { get { return Paths.Combine(Paths.DocumentsPath, "TurboNet", "twitter_friends.json"); } }

	static string facebookFriendsPath { get { return Paths.Combine(Paths.DocumentsPath, "TurboNet", "facebook_friends.json"); } }

	static string localScoresPath { get { return Paths.Combine(Paths.DocumentsPath, "TurboNet", "local_scores.json"); } }

	static string followedPath { get { return Paths.Combine(Paths.DocumentsPath, "TurboNet", "followed.json"); } }

	protected override void Init()
	{
		UnityEngine.Object.DontDestroyOnLoad(gameObject);
		game = "madskillsmotocross2";
		gameVersion = Game.version;
		platform = Application.platform == RuntimePlatform.IPhonePlayer ? "ios" : "android";
		facebookAppId = Environment.GetEnvironmentVariable("FACEBOOK_APP_ID") ?? "123456789012345";
		requestHandler = new TNRequestHandler(game, gameVersion, platform, protocolVersion, null, null);
		// Built before any user exists and rebuilt on disconnect, so the Set methods below call it
		// without a null check.
		followManager = new FollowManager(followedPath);
		eventManager = new EventManager(requestHandler);
		trackChecker = new TrackChecker();

		User savedUser = LoadUser();
		if (savedUser != null)
		{
			// The Facebook manager is set before ConnectUser so the leaderboard manager built
			// there picks it up. The cached list is used when the file loads, otherwise a fresh
			// one; either way an update is started.
			if (savedUser.IsLoggedIn<FacebookCredentials>())
			{
				var friendManager = FacebookFriendManager.Load(facebookFriendsPath, savedUser, failureSolver.OnInvalidAccessToken)
					?? new FacebookFriendManager(savedUser, failureSolver.OnInvalidAccessToken);
				friendManager.StartUpdateFacebookFriends(null, null);
				SetFacebookFriendManager(friendManager, false);
			}
			// The Twitter and Google Play logins start only after the user is connected and finish
			// asynchronously through Update.
			ConnectUser(savedUser);
			if (savedUser.IsLoggedIn<TwitterCredentials>())
			{
				twitterAutoLogin = new TwitterAutoLogin();
				twitterAutoLogin.Login(savedUser, twitterFriendsPath);
			}
			if (savedUser.IsLoggedIn<GooglePlayCredentials>())
			{
				googlePlayAutoLogin = new GooglePlayAutoLogin();
				googlePlayAutoLogin.Login(savedUser, null);
			}
		}
	}

	void Update()
	{
		// Sent once through the anonymous handler, then cleared so it is not sent again next
		// frame.
		if (powerUserNotification != null)
		{
			powerUserNotification.Send(requestHandler);
			powerUserNotification = null;
		}
		requestHandler.Poll();
		followManager.Poll();
		trackChecker.Poll();
		if (facebookFriendManager != null)
		{
			facebookFriendManager.Poll();
		}
		if (twitterFriendManager != null)
		{
			twitterFriendManager.Poll();
		}
		if (googlePlayFriendManager != null)
		{
			googlePlayFriendManager.Poll();
		}
		if (leaderboardManager != null)
		{
			leaderboardManager.Poll();
		}
		if (followings != null)
		{
			followings.Poll();
		}
		if (challengeManager != null)
		{
			challengeManager.Poll();
		}
		if (googlePlayAutoLogin != null)
		{
			googlePlayAutoLogin.Poll();
			// A finished auto login is dropped so it is no longer polled.
			if (googlePlayAutoLogin.IsDone())
			{
				googlePlayAutoLogin = null;
			}
		}
		if (twitterAutoLogin != null)
		{
			twitterAutoLogin.Poll();
			if (twitterAutoLogin.IsDone())
			{
				twitterAutoLogin = null;
			}
		}
	}

	/// <summary>
	/// Scores are saved on pause because a paused mobile app can be ended without OnApplicationQuit
	/// being called.
	/// </summary>
	void OnApplicationPause(bool paused)
	{
		if (paused)
		{
			SaveLocalScores();
		}
	}

	void OnApplicationQuit()
	{
		SaveLocalScores();
	}

	/// <summary>True while a TurboNet user is connected (its id and password are known).</summary>
	public bool IsAuthenticated()
	{
		// Only checks that a user object is held; nothing is asked of the server.
		return user != null;
	}

	/// <summary>True while the connected user still holds the credentials of a provider it can log in again with.</summary>
	public bool IsAuthenticationIntact()
	{
		return IsAuthenticated() && (user.IsLoggedIn<FacebookCredentials>() || user.IsLoggedIn<TwitterCredentials>()
			|| user.IsLoggedIn<GooglePlayCredentials>() || user.IsLoggedIn<GameCenterCredentials>());
	}

	public bool IsLoggedIn<T>() where T : class, Credentials
	{
		return IsAuthenticated() && user.IsLoggedIn<T>();
	}

	/// <summary>Drops the provider's credentials and friend list from the connected user; the user stays connected.</summary>
	public void LogOut<T>() where T : class, Credentials
	{
		// Stops when no user is connected or the user held no such credentials, so no file is
		// deleted and nothing is saved.
		if (!IsAuthenticated() || !user.LogOut<T>())
		{
			return;
		}
		if (typeof(T) == typeof(FacebookCredentials))
		{
			SetFacebookFriendManager(null, false);
			// Deleting the cached list keeps the next Init from reloading it.
			File.Delete(facebookFriendsPath);
		}
		else if (typeof(T) == typeof(TwitterCredentials))
		{
			SetTwitterFriendManager(null, false);
			File.Delete(twitterFriendsPath);
		}
		else if (typeof(T) == typeof(GooglePlayCredentials))
		{
			// Google Play has no friend file to delete.
			SetGooglePlayFriendManager(null, false);
		}
		// The saved user no longer holds these credentials, so the next start does not log in with
		// them again.
		SaveUser();
	}

	/// <summary>Logs out of the provider's own session too, so that the next login asks the player again.</summary>
	public void LogOutHard<T>() where T : class, Credentials
	{
		// The provider SDK is logged out even when LogOut returned early.
		LogOut<T>();
		if (typeof(T) == typeof(FacebookCredentials))
		{
			FacebookSDK.Logout();
		}
		else if (typeof(T) == typeof(TwitterCredentials))
		{
			TwitterSDK.Logout();
		}
		else if (typeof(T) == typeof(GooglePlayCredentials))
		{
			GameService.Binding.Logout();
		}
	}

	/// <summary>
	/// Makes the user the connected one, saves it, and sets up its leaderboards, follows and jam. The same user
	/// logging in again with one provider keeps the credentials of the others.
	/// </summary>
	public void ConnectUser(User user)
	{
		// The previous user's scores are written before its leaderboard manager is replaced.
		SaveLocalScores();
		if (this.user != null && this.user.userId == user.userId)
		{
			// After both merges the incoming object holds the credentials of both objects, so
			// logging in through Twitter as a user already connected with Facebook keeps both.
			this.user.MergeIn(user);
			user.MergeIn(this.user);
		}
		this.user = user;
		SaveUser();

		// Stays null when no scores file exists yet.
		LocalScores localScores = null;
		if (File.Exists(localScoresPath))
		{
			using (FileStream stream = File.OpenRead(localScoresPath))
			{
				localScores = LocalScores.Load(stream);
			}
		}
		leaderboardManager = new LeaderboardManager(game, gameVersion, platform, protocolVersion, user, localScores);
		leaderboardManager.facebookFriendManager = facebookFriendManager;
		leaderboardManager.twitterFriendManager = twitterFriendManager;
		leaderboardManager.googlePlayFriendManager = googlePlayFriendManager;
		leaderboardManager.followManager = followManager;
		followManager.user = user;
		followings = new Followings(user, followManager, Paths.Combine(Paths.DocumentsPath, "TurboNet", "followings.json"));
		// Cleared so the call below builds a jam manager signed as the new user.
		jamManager = null;
		EnsureJamManagerExists();
		// Challenges get their own handler signed with the user's id and password.
		challengeManager = new ChallengeManager(new TNRequestHandler(game, gameVersion, platform, protocolVersion, user.userId, user.password));
	}

	/// <summary>Forgets the connected user and all that is kept for it, the player's progress on this device too.</summary>
	public void DisconnectUser()
	{
		SaveLocalScores();
		SetFacebookFriendManager(null, false);
		SetTwitterFriendManager(null, false);
		SetGooglePlayFriendManager(null, false);
		user = null;
		leaderboardManager = null;
		followings = null;
		jamManager = null;
		challengeManager = null;
		File.Delete(userPath);
		File.Delete(followedPath);
		// Recreated after its file is deleted, so followManager is never null.
		followManager = new FollowManager(followedPath);
		File.Delete(twitterFriendsPath);
		File.Delete(facebookFriendsPath);
		File.Delete(localScoresPath);
		// The player's progress on the device is wiped along with the account.
		PublicProfile.GetMe().Wipe();
		PublicProfile.DestroyMe();
		MonoSingleton<PrivateProfile>.instance.Wipe();
		MonoSingleton<Purchases>.instance.Wipe();
		MonoSingleton<AchievementSystem>.instance.Wipe();
	}

	/// <summary>Sets the Facebook friend list; with save it is written to the file the next start reads it from.</summary>
	public void SetFacebookFriendManager(FacebookFriendManager friendManager, bool save)
	{
		facebookFriendManager = friendManager;
		followManager.SetFacebookFriendManager(friendManager);
		if (leaderboardManager != null)
		{
			leaderboardManager.facebookFriendManager = friendManager;
		}
		// Null only clears the list in memory; deleting the file is left to LogOut and
		// DisconnectUser.
		if (save && friendManager != null)
		{
			friendManager.Save(facebookFriendsPath);
		}
	}

	/// <summary>Sets the Twitter friend list; with save it is written to the file the next start reads it from.</summary>
	public void SetTwitterFriendManager(TwitterFriendManager friendManager, bool save)
	{
		twitterFriendManager = friendManager;
		followManager.SetTwitterFriendManager(friendManager);
		if (leaderboardManager != null)
		{
			leaderboardManager.twitterFriendManager = friendManager;
		}
		if (save && friendManager != null)
		{
			friendManager.Save(twitterFriendsPath);
		}
	}

	public void SetGooglePlayFriendManager(DummyFriendManager friendManager, bool save)
	{
		googlePlayFriendManager = friendManager;
		if (leaderboardManager != null)
		{
			leaderboardManager.googlePlayFriendManager = friendManager;
		}
	}

	/// <summary>A client that sends requests as the user (the connected one by default) with its friend lists.</summary>
	public AuthenticatedClient InstantiateAuthenticatedClient(User user = null)
	{
		// The friend managers are copied in when the client is built, so a later Set call here
		// does not reach an existing client.
		return new AuthenticatedClient(game, gameVersion, platform, protocolVersion, user ?? this.user)
		{
			facebookFriendManager = facebookFriendManager,
			twitterFriendManager = twitterFriendManager,
			googlePlayFriendManager = googlePlayFriendManager,
			followManager = followManager
		};
	}

	public FailureAction HandleFailure()
	{
		return failureSolver.HandleFailure();
	}

	public FailureAction HandleTwitterFailure(ResponseStatus status)
	{
		return failureSolver.HandleTwitterFailure(status);
	}

	public FailureAction HandleTwitterFailure(string error, int? errorCode)
	{
		return failureSolver.HandleTwitterFailure(error, errorCode);
	}

	public void EnsureJamManagerExists()
	{
		// Needs a connected user, since it reads user.userId.
		if (jamManager == null)
		{
			jamManager = new JamManager(new TNRequestHandler(game, gameVersion, platform, protocolVersion, user.userId, user.password), user.userId);
		}
	}

	public LocalScores GetLocalScores()
	{
		// Null while no user is connected.
		return leaderboardManager != null ? leaderboardManager.localScores : null;
	}

	/// <summary>Asks the server whether the username is free; with suggest, a free name like it comes back when it is not.</summary>
	public void IsUsernameAvailable(string username, bool suggest, Action<string, bool> onResult, Action<ResponseStatus, string> onFailed)
	{
		var data = new Dictionary<string, object> { { "username", username }, { "suggest", suggest } };
		requestHandler.SendRequest("isusernameavailable", data, delegate(IDictionary<string, object> responseData, bool success, ResponseStatus status)
		{
			if (success)
			{
				// suggestion is null when the server sends none.
				onResult(responseData.GetValue<string>("suggestion", null), responseData.GetRequiredValue<bool>("available"));
			}
			else
			{
				onFailed(status, responseData.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!"));
			}
		});
	}

	/// <summary>
	/// Moves the local scores to the boards of the player's nation and region: the national and regional boards
	/// replace the old ones, the global and division boards stay. A score whose boards changed must be uploaded again.
	/// </summary>
	public static void UpdateLocalScoresWithNation(LocalScores localScores, Nation nation, Region region)
	{
		foreach (LocalScores.Score score in localScores)
		{
			// The first board id is taken as the global board, and the new boards' names are built
			// from the first board name.
			var globalBoardId = new BoardId(score.boardIds[0]);
			var boardIds = new List<string>();
			var boardNames = new List<string>();
			for (int i = 0; i < score.boardIds.Count; i++)
			{
				var boardId = new BoardId(score.boardIds[i]);
				// Keeps every board that is neither national nor regional, in its old order.
				if (!boardId.IsNation() && !boardId.IsRegion())
				{
					boardIds.Add(score.boardIds[i]);
					boardNames.Add(score.boardNames[i]);
				}
			}
			if (nation != null)
			{
				// For example, boards [global, division, old national] with a nation N and region
				// R become [global, division, national N, regional N R]. A nation alone adds only
				// its national board.
				boardIds.Add(globalBoardId.GetNationalId(nation));
				boardNames.Add(score.boardNames[0] + " " + nation.name);
				if (region != null)
				{
					boardIds.Add(globalBoardId.GetRegionalId(nation, region));
					boardNames.Add(score.boardNames[0] + " " + region.name);
				}
			}
			// When the list comes out the same, the uploaded flag is left as it was.
			if (!boardIds.SequenceEqual(score.boardIds))
			{
				score.boardIds = boardIds;
				score.boardNames = boardNames;
				score.uploaded = false;
			}
		}
	}

	void SaveLocalScores()
	{
		// Nothing is written while no user is connected.
		if (leaderboardManager != null)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(localScoresPath));
			// File.Create replaces any earlier file.
			using (FileStream stream = File.Create(localScoresPath))
			{
				leaderboardManager.localScores.Save(stream);
			}
		}
	}

	void SaveUser()
	{
		// Provider entries are added only for the credentials the user holds; LoadUser reads the
		// same keys back.
		var saved = new Dictionary<string, object>
		{
			{ "userId", user.userId }, { "password", user.password }, { "username", user.username }, { "name", user.name }
		};
		var facebook = user.GetCredentials<FacebookCredentials>();
		if (facebook != null)
		{
			saved["facebook"] = new Dictionary<string, object>
			{
				{ "facebookId", facebook.facebookId }, { "accessToken", facebook.accessToken }, { "name", facebook.name }
			};
		}
		var twitter = user.GetCredentials<TwitterCredentials>();
		if (twitter != null)
		{
			saved["twitter"] = new Dictionary<string, object>
			{
				{ "twitterId", twitter.twitterId }, { "twitterHandle", twitter.twitterHandle },
				{ "accessToken", twitter.accessToken }, { "accessTokenSecret", twitter.accessTokenSecret }
			};
		}
		var googlePlay = user.GetCredentials<GooglePlayCredentials>();
		if (googlePlay != null)
		{
			saved["googlePlay"] = new Dictionary<string, object> { { "playerId", googlePlay.playerId }, { "alias", googlePlay.alias } };
		}
		var gameCenter = user.GetCredentials<GameCenterCredentials>();
		if (gameCenter != null)
		{
			saved["gameCenter"] = new Dictionary<string, object> { { "playerId", gameCenter.playerId }, { "alias", gameCenter.alias } };
		}
		Directory.CreateDirectory(Path.GetDirectoryName(userPath));
		JSON.SaveToFile(userPath, saved);
	}

	static User LoadUser()
	{
		// No file means no saved user, and Init starts without one.
		if (!File.Exists(userPath))
		{
			return null;
		}
		Dictionary<string, object> saved = JSON.LoadFromFile(userPath);
		// userId and password must be present; username and name may be missing.
		var user = new User(saved.GetRequiredValue<string>("userId"), saved.GetRequiredValue<string>("password"),
			saved.GetValue<string>("username", null), saved.GetValue<string>("name", null), null);
		var facebook = saved.GetValue<Dictionary<string, object>>("facebook", null);
		if (facebook != null)
		{
			// Each provider's credentials are added by merging in a user object that holds only
			// them.
			user.MergeIn(new User(user.userId, null, null, null, new FacebookCredentials(facebook.GetValue<string>("facebookId", null),
				facebook.GetValue<string>("accessToken", null), facebook.GetValue<string>("name", null))));
		}
		var twitter = saved.GetValue<Dictionary<string, object>>("twitter", null);
		if (twitter != null)
		{
			user.MergeIn(new User(user.userId, null, null, null, new TwitterCredentials(twitter.GetValue<string>("twitterId", null),
				twitter.GetValue<string>("twitterHandle", null), twitter.GetValue<string>("accessToken", null), twitter.GetValue<string>("accessTokenSecret", null))));
		}
		var googlePlay = saved.GetValue<Dictionary<string, object>>("googlePlay", null);
		if (googlePlay != null)
		{
			user.MergeIn(new User(user.userId, null, null, null, new GooglePlayCredentials(googlePlay.GetValue<string>("playerId", null), googlePlay.GetValue<string>("alias", null))));
		}
		var gameCenter = saved.GetValue<Dictionary<string, object>>("gameCenter", null);
		if (gameCenter != null)
		{
			user.MergeIn(new User(user.userId, null, null, null, new GameCenterCredentials(gameCenter.GetValue<string>("playerId", null), gameCenter.GetValue<string>("alias", null))));
		}
		return user;
	}
}
