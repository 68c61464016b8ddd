/*
 * Runs a Twitter sign-in as a component on a given game object. The steps are the SDK's login
 * dialog, verifying the Twitter account, then either a TurboNet login with those credentials or
 * attaching (or moving) the account to an already signed-in TurboNet user, then fetching Twitter
 * friends and following them through TurboNet's follow manager. Each step's request is kept in a
 * field and polled from Update, and its callback clears that field and starts the next step. The
 * flow ends by calling the success, failed or canceled callback and destroying the component;
 * destroying it earlier counts as a cancel.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Drasania.Net;

public class TwitterLoginFlow : MonoBehaviour
{
	SharedActivityPopup activityPopup;

	Action<User, TwitterFriendManager> onSuccessAction;
	Action onFailedAction;
	Action onCanceledAction;

	bool done;

	TwitterCredentials twitterCredentials;
	User user; // Twitter user *and* MSM2 user
	TwitterFriendManager twFriendManager;
	FollowManager followManager;

	bool updatingFollowManager;

	TwitterSDKLogin sdkLogin;
	TwitterRequestHandler twRequestHandler;
	TwitterLogin loginRequest;
	AttachTwitter attachTwitter;

	/// <summary>
	/// Adds the component to the attachee and starts at once. Destroying the returned component
	/// before it finishes reports a cancel through OnDestroy.
	/// </summary>
	public static TwitterLoginFlow Login(GameObject attachee, SharedActivityPopup activityPopup,
	                          Action<User, TwitterFriendManager> onSuccess,
	                          Action onFailed = null, Action onCanceled = null)
	{
		var component = attachee.AddComponent<TwitterLoginFlow>();
		component.activityPopup = activityPopup;
		component.Login(onSuccess, onFailed, onCanceled);
		return component;
	}

	void Login(Action<User, TwitterFriendManager> onSuccess, Action onFailed, Action onCanceled)
	{
		// Log out both the current user and the user who tried to log in (the current Twitter user).
		MonoSingleton<TurboNet>.instance.LogOut<TwitterCredentials>();

		Debug.Log("Logging in with Twitter.");
		onSuccessAction = onSuccess;
		onFailedAction = onFailed;
		onCanceledAction = onCanceled;

		// Log out to get the login dialog even if there is a session.
		TwitterSDK.Logout();
		// The dialog's cancel and the popup's close both lead to LoginCanceled. The SDK's answer
		// only arrives when Update polls sdkLogin.
		sdkLogin = TwitterSDK.Login(OnLoggedInSuccess, delegate {
			LoginCanceled("User canceled the Twitter login.");
		}, OnLoggedInFailed);

		activityPopup.Show("Connecting with Twitter...", delegate {
			LoginCanceled("User closed activity popup.");
		});
	}

	void OnLoggedInSuccess()
	{
		// Cleared first so that Update stops polling the finished SDK login before the next step
		// starts.
		sdkLogin = null;
		FetchTwitterCredentials();
	}

	void OnLoggedInFailed(string error)
	{
		sdkLogin = null;
		LoginFailed("Couldn't connect with Twitter.", error);
	}

	void FetchTwitterCredentials()
	{
		twRequestHandler = new TwitterRequestHandler();
		// The reply comes back through VerifyCredentialsFinished when Update polls
		// twRequestHandler.
		twRequestHandler.SendRequest(HTTPRequestHandler.Method.GET, "account/verify_credentials.json?include_entities=false&skip_status=true", null, VerifyCredentialsFinished);
	}

	void VerifyCredentialsFinished(bool success, IDictionary<string, object> dictionary, IList<object> list, string error, int? errorCode)
	{
		twRequestHandler = null;
		if(success) {
			try {
				// The id and screen name come from the reply, and the token and secret come from
				// the SDK session. Any exception while building the credentials becomes a login
				// failure instead of escaping the callback.
				twitterCredentials = new TwitterCredentials(dictionary.GetRequiredValue<string>("id_str"),
					dictionary.GetRequiredValue<string>("screen_name"), TwitterSDK.oauthToken, TwitterSDK.oauthTokenSecret);
			} catch(Exception e) {
				LoginFailed("We couldn't fetch your Twitter identification.", e.Message);
				return;
			}
			LoginTurboNetUser();
		} else {
			LoginFailed("We couldn't fetch your Twitter identification.", error);
		}
	}

	void LoginTurboNetUser()
	{
		TurboNet turboNet = MonoSingleton<TurboNet>.instance;
		// If a user is already signed in, the player is asked before the Twitter account is
		// attached to that user. Otherwise the flow logs in to TurboNet with the Twitter
		// credentials.
		if(turboNet.IsAuthenticated()) {
			Alert.Show("Are you sure you want to connect @" +
				twitterCredentials.twitterHandle + " to your account " + turboNet.user.username + "?",
				Alert.Type.YesNo,
				delegate(MessagePopup popup, string action) {
					// Any other action cancels the flow.
					if(action == "是") {
						Debug.Log("Attach Twitter to the current account.");
						attachTwitter = new AttachTwitter(
							turboNet.game, turboNet.gameVersion, turboNet.platform,
							turboNet.user, twitterCredentials, false,
							AttachTwitterSuccessful, AttachTwitterFailed);
					} else {
						LoginCanceled("User didn't want to attach Twitter.");
					}
				}
			);
		} else {
			// The answer arrives in TurboNetTwitterLoginFinished or TurboNetTwitterLoginFailed
			// when Update polls loginRequest.
			loginRequest = new TwitterLogin(turboNet.game, turboNet.gameVersion, turboNet.platform, twitterCredentials,
					TurboNetTwitterLoginFinished, TurboNetTwitterLoginFailed);
		}
	}

	void TurboNetTwitterLoginFinished(User user)
	{
		loginRequest = null;
		this.user = user;
		FetchTwitterFriends();
	}

	void TurboNetTwitterLoginFailed(ResponseStatus status, string errorMessage)
	{
		loginRequest = null;
		switch(status) {
		// Only this status gets its own message; every other status goes to TurboNetFailed.
		case ResponseStatus.BELONGS_TO_OTHER_USER:
			LoginFailed("That username is already taken by another player. Please select a different name.", errorMessage);
			break;
		default:
			TurboNetFailed(status, errorMessage);
			break;
		}
	}

	void AttachTwitterSuccessful(TwitterCredentials credentials)
	{
		attachTwitter = null;
		twitterCredentials = credentials;

		// Keep the existing TurboNet user but update the Twitter info.
		User user = MonoSingleton<TurboNet>.instance.user;
		// Rebuilt as a TwitterUser carrying the credentials the server returned, keeping the
		// TurboNet id, password and names.
		this.user = new TwitterUser(user.userId, user.password, user.username, user.name, credentials);

		FetchTwitterFriends();
	}

	void AttachTwitterFailed(ResponseStatus status, string errorMessage)
	{
		attachTwitter = null;

		switch(status) {
		case ResponseStatus.BELONGS_TO_OTHER_USER:
			// The account is tied to another TurboNet user, so the player is offered a move, which
			// MoveCredentials requests with the move flag set.
			Alert.Show("Your Twitter user @" + twitterCredentials.twitterHandle + " is registered with another account. "
				+ "Would you like to move your Twitter user to your current account \"" + MonoSingleton<TurboNet>.instance.user.username
				+ "\" instead? "
				+ "Note that you won't be able to login with your other account if you do this.",
				Alert.Type.YesNo,
				delegate(MessagePopup popup, string action) {
					if(action == "是") {
						MoveCredentials();
					} else {
						LoginCanceled("User didn't want to move Twitter.");
					}
				}
			);
			break;
		default:
			TurboNetFailed(status, errorMessage);
			break;
		}
	}

	void MoveCredentials()
	{
		var turboNet = MonoSingleton<TurboNet>.instance;
		bool moveCredentials = true;
		// Success joins the attach path. Failure has its own handler rather than
		// AttachTwitterFailed, so a second BELONGS_TO_OTHER_USER cannot raise the move question
		// again.
		attachTwitter = new AttachTwitter(
			turboNet.game, turboNet.gameVersion, turboNet.platform,
			turboNet.user, twitterCredentials, moveCredentials,
			AttachTwitterSuccessful,
			delegate(ResponseStatus status, string errorMessage) {
				LoginFailed("Your Twitter user couldn't be moved to your current account. Please try again.", errorMessage);
			}
		);
	}

	void FetchTwitterFriends()
	{
		// Polled from Update until AbortLogin clears it. On success it is handed to the caller.
		twFriendManager = new TwitterFriendManager(user);
		twFriendManager.StartUpdateFriends(TwitterFriendsUpdated, TwitterFriendsUpdateFailed);
	}

	void TwitterFriendsUpdated(TwitterFriendManager manager, bool friendsChanged)
	{
		twFriendManager.LogFriends();
		FollowFriends();
	}

	void TwitterFriendsUpdateFailed(TwitterFriendManager manager)
	{
		LoginFailed("We couldn't fetch the people you follow on Twitter.");
	}

	void FollowFriends()
	{
		// TurboNet's shared follow manager gets this flow's friend manager and, only if it has no
		// user yet, this flow's user. AbortLogin undoes both.
		followManager = MonoSingleton<TurboNet>.instance.followManager;
		followManager.SetTwitterFriendManager(twFriendManager);
		if(followManager.user == null) {
			followManager.user = user;
		}

		// From here Update drives the follow manager every frame until all followings complete or
		// the last request fails.
		updatingFollowManager = true;
	}

	void FollowFriendsCompleted(bool success)
	{
		updatingFollowManager = false;

		// Don't abort if setting the followed users failed, since it's not critical.
		if(!success) {
			Debug.LogWarning("Failed to follow Twitter friends right now. Will try again later.");
		}

		LoginSuccessful();
	}

	void LoginSuccessful()
	{
		Debug.Log("Login successful.");
		// Set before the callback and Destroy, so that OnDestroy does not report a cancel after a
		// success.
		done = true;
		onSuccessAction(user, twFriendManager);
		Destroy(this);
	}

	/// <summary>A TurboNet failure that needs no special handling: the server's own message, no connection, or any other error.</summary>
	void TurboNetFailed(ResponseStatus status, string errorMessage)
	{
		switch(status) {
		case ResponseStatus.USER_MESSAGE:
			LoginFailed(errorMessage);
			break;
		case ResponseStatus.WWW_ERROR:
			LoginFailed("It looks like you don't have an Internet connection. Please try again.", errorMessage);
			break;
		default:
			LoginFailed("Couldn't sign in to the Mad Skills Motocross 2 server. Please try again.", status + ": " + errorMessage);
			break;
		}
	}

	void LoginFailed(string userFriendlyMessage, string errorMessage = null)
	{
		string message = userFriendlyMessage;
		if(errorMessage != null) {
			// The detail is joined to the message only for the log; the alert receives the two
			// parts separately.
			message += "\n" + errorMessage;
		}

		Debug.LogWarning("Login failed: " + message);
		// Runs before the caller's callback, so no request is still being polled and the flow
		// cannot advance further.
		AbortLogin();

		if(onFailedAction != null) {
			onFailedAction();
		}

		Alert.ShowError(userFriendlyMessage, errorMessage);
		Destroy(this);
	}

	void LoginCanceled(string cancelMessage)
	{
		Debug.Log("Login canceled: " + cancelMessage);
		AbortLogin();

		if(onCanceledAction != null) {
			onCanceledAction();
		}
		Destroy(this);
	}

	void AbortLogin()
	{
		activityPopup.Hide();

		// Reset the current user.
		if(followManager != null) {
			followManager.SetTwitterFriendManager(null);
			// Removes the user only if it is this flow's user, so a user set elsewhere stays on
			// the shared manager.
			if(followManager.user == user) {
				followManager.user = null;
			}
		}

		// Nulling the requests stops Update from polling them, so a reply that arrives later never
		// reaches its callback.
		sdkLogin = null;
		twRequestHandler = null;
		loginRequest = null;
		attachTwitter = null;
		twFriendManager = null;
		followManager = null;

		TwitterSDK.Logout();

		// Marks the flow finished, so the Destroy that follows does not run OnDestroy's cancel a
		// second time.
		done = true;
	}

	void Update()
	{
		// Each step's object is polled only while its field is set, so every step callback runs
		// from here, inside Update.
		if(sdkLogin != null) {
			sdkLogin.Poll();
		}

		if(twRequestHandler != null) {
			twRequestHandler.Poll();
		}

		if(loginRequest != null) {
			loginRequest.Poll();
		}

		if(attachTwitter != null) {
			attachTwitter.Poll();
		}

		if(twFriendManager != null) {
			twFriendManager.Poll();
		}

		if(followManager != null && updatingFollowManager) {
			followManager.UpdateFollowingNow();
			followManager.Poll();

			// allFollowingsCompleted is passed as the success flag, so a stop caused by
			// lastRequestFailed reports false. The login still succeeds in either case.
			if(followManager.allFollowingsCompleted || followManager.lastRequestFailed) {
				FollowFriendsCompleted(followManager.allFollowingsCompleted);
			}
		}
	}

	void OnDestroy()
	{
		// Destroying the component mid-flow, for example along with its game object, cancels the
		// flow and notifies the cancel callback.
		if(!done) {
			LoginCanceled("The login game object was destroyed");
		}
	}
}
