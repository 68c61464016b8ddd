/*
 * Runs a single Facebook sign-in as a component added to a game object. It opens the Facebook SDK
 * login, fetches the Facebook id and app id, signs in to or attaches Facebook to the TurboNet
 * account, fetches Facebook friends, and follows them through the shared FollowManager. Each
 * network step is an object held in a field and advanced by Update's Poll calls, and its callback
 * starts the next step. Finishing paths go through LoginSuccessful, LoginFailed or LoginCanceled,
 * which run the caller's callback and destroy the component.
 */
using System;
using UnityEngine;
using Drasania.Net;

public class FacebookLoginFlow : MonoBehaviour
{
	SharedActivityPopup activityPopup;

	Action<User, FacebookFriendManager> onSuccessAction;
	Action onFailedAction;
	Action onCanceledAction;
	
	/// <summary>
	/// Set when the flow succeeds or is aborted. OnDestroy reports a cancel only while it is false,
	/// so the Destroy that follows success, failure or cancel doesn't send a second callback.
	/// </summary>
	bool done;
	
	/// <summary>
	/// The id and app-id fetches finish independently and in either order, so both flags must be
	/// true before TurboNet sign-in starts.
	/// </summary>
	bool hasFetchedFacebookId;
	bool hasFetchedFacebookAppId;
	FacebookCredentials facebookCredentials;
	User user; // Facebook user *and* MSM2 user
	FacebookFriendManager fbFriendManager;
	FollowManager followManager;
	
	/// <summary>
	/// True from FollowFriends until the follow manager finishes or fails. Update drives the follow
	/// manager only while it is set.
	/// </summary>
	bool updatingFollowManager;
	
	FBGraphRequestHandler fbRequestHandler;
	FacebookLogin loginRequest;
	AttachFacebook attachFacebook;

	/// <summary>
	/// Adds the component to attachee and starts the flow at once. activityPopup must be non-null
	/// because it is shown immediately and hidden on abort. onFailed and onCanceled may be null.
	/// </summary>
	public static FacebookLoginFlow Login(GameObject attachee, SharedActivityPopup activityPopup,
	                          Action<User, FacebookFriendManager> onSuccess,
	                          Action onFailed = null, Action onCanceled = null)
	{
		var component = attachee.AddComponent<FacebookLoginFlow>();
		component.activityPopup = activityPopup;
		component.Login(onSuccess, onFailed, onCanceled);
		return component;
	}
	
	void Login(Action<User, FacebookFriendManager> onSuccess, Action onFailed, Action onCanceled)
	{
		// Log out both the current user and the user who tried to log in (the current Facebook user).
		MonoSingleton<TurboNet>.instance.LogOut<FacebookCredentials>();
		
		Debug.Log("Logging in with Facebook.");
		onSuccessAction = onSuccess;
		onFailedAction = onFailed;
		onCanceledAction = onCanceled;
		
		// Listeners are added before Login so neither event can be missed. They are removed on
		// success or by AbortLogin.
		FacebookSDK.AddLoginListeners(OnLoggedInSuccess, OnLoggedInFailed);
		
		// Need to log out to trigger login popup, if we have a valid session.
		FacebookSDK.Logout();

		// Show popup to login with Facebook.
		FacebookSDK.Login();
		
		// Closing the activity popup at any point cancels the whole flow.
		activityPopup.Show("Connecting with Facebook...", delegate {
			LoginCanceled("User closed activity popup.");
		});
	}
	
	void OnLoggedInSuccess()
	{
		StopListeningToFacebookLogin();
		FetchFacebookCredentials();
	}
	
	void OnLoggedInFailed(Prime31.P31Error error)
	{
		// The message is lowercased so the cancel check ignores case. A null message, or a missing
		// or non-string reason, becomes empty and falls through to the generic failure.
		string message = (error.message ?? string.Empty).ToLower();
		string reason = string.Empty;
		if(error.userInfo != null) {
			object reasonObject;
			error.userInfo.TryGetValue("com.facebook.sdk:ErrorLoginFailedReason", out reasonObject);
			reason = reasonObject as string ?? string.Empty;
		}

		// A user cancel goes to onCanceled rather than showing an error. The disallowed reason
		// gets its own explanation, and anything else shows the raw error as detail.
		if(message.Contains("user canceled")
		               || reason == "com.facebook.sdk:SystemLoginCancelled") {
			LoginCanceled("User canceled the Facebook popup.");
		} else if(reason == "com.facebook.sdk:SystemLoginDisallowedWithoutError") {
			LoginFailed("Mad Skills Motocross 2 is not allowed to access your Facebook account. Please go to your device's settings and allow Facebook access.");
		} else {
			LoginFailed("Couldn't connect with Facebook.", error.ToString());
		}
	}
	
	void StopListeningToFacebookLogin()
	{
		FacebookSDK.RemoveLoginListeners(OnLoggedInSuccess, OnLoggedInFailed);
	}
	
	void FetchFacebookCredentials()
	{
		string token = FacebookSDK.accessToken;
		var credentials = new FacebookCredentials(token);

		// Both fetches share this handler, which Update polls until DidFetchFacebookInfo drops it.
		fbRequestHandler = new FBGraphRequestHandler(token);
		credentials.FetchFacebookId(fbRequestHandler, FetchFacebookIdFinished);
		credentials.FetchFacebookAppId(fbRequestHandler, FetchFacebookAppIdFinished);
	}
	
	void FetchFacebookIdFinished(bool success, FacebookCredentials credentials, string errorMessage, bool validAccessToken)
	{
		if(success) {
			facebookCredentials = credentials;
			hasFetchedFacebookId = true;
			DidFetchFacebookInfo();
		} else {
			LoginFailed("We couldn't fetch your Facebook identification.", errorMessage);
		}
	}
	
	void FetchFacebookAppIdFinished(bool success, string facebookAppId, string errorMessage, bool validAccessToken)
	{
		if(success) {
			// The token must belong to the Facebook app id configured in TurboNet; any other app
			// id fails the login.
			if(facebookAppId != MonoSingleton<TurboNet>.instance.facebookAppId) {
				LoginFailed("When asked you must allow basic access for Mad Skills Motocross 2 on Facebook. Please try again.");
			} else {
				hasFetchedFacebookAppId = true;
				DidFetchFacebookInfo();
			}
		} else {
			LoginFailed("We couldn't fetch your Facebook identification.", errorMessage);
		}
	}
	
	void DidFetchFacebookInfo()
	{
		// Runs after each successful fetch, and only the second one to arrive goes on.
		if(hasFetchedFacebookId && hasFetchedFacebookAppId) {
			fbRequestHandler = null;
			LoginTurboNetUser();
		}
	}
	
	void LoginTurboNetUser()
	{
		TurboNet turboNet = MonoSingleton<TurboNet>.instance;
		// A player who is already signed in is asked to attach Facebook to that account. Otherwise
		// a Facebook login request is sent and polled through loginRequest.
		if(turboNet.IsAuthenticated()) {
			Alert.Show("Are you sure you want to connect " +
				facebookCredentials.name + " to your account " + turboNet.user.username + "?",
				Alert.Type.YesNo,
				delegate(MessagePopup popup, string action) {
					// Only this exact action string attaches; any other answer cancels the flow.
					if(action == "是") {
						Debug.Log("Attach Facebook to the current account.");
						attachFacebook = new AttachFacebook(
							turboNet.game, turboNet.gameVersion, turboNet.platform,
							turboNet.user, facebookCredentials, false,
							AttachFacebookSuccessful, AttachFacebookFailed);
					} else {
						LoginCanceled("User didn't want to attach Facebook.");
					}
				}
			);
		} else {
			loginRequest = new FacebookLogin(turboNet.game, turboNet.gameVersion, turboNet.platform, facebookCredentials,
					TurboNetFacebookLoginFinished, TurboNetFacebookLoginFailed);
		}
	}
	
	void TurboNetFacebookLoginFinished(User user)
	{
		this.user = user;
		FetchFacebookFriends();
	}
	
	void TurboNetFacebookLoginFailed(ResponseStatus status, string errorMessage)
	{
		switch(status) {
		case ResponseStatus.BELONGS_TO_OTHER_USER:
			LoginFailed("That username is already taken by another player. Please select a different name.", errorMessage);
			break;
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
	
	void AttachFacebookSuccessful(FacebookCredentials credentials)
	{
		attachFacebook = null;
		facebookCredentials = credentials;
		
		// Keep the existing TurboNet user but update the Facebook info.
		User user = MonoSingleton<TurboNet>.instance.user;
		string facebookName = credentials.name;
		// The account keeps its TurboNet id, password and username. Only the Facebook name and
		// credentials come from the attach response.
		this.user = new FacebookUser(user.userId, user.password, user.username, facebookName, credentials);
		
		FetchFacebookFriends();
	}
	
	void AttachFacebookFailed(ResponseStatus status, string errorMessage)
	{
		attachFacebook = null;
		
		switch(status) {
		case ResponseStatus.BELONGS_TO_OTHER_USER:
			// The Facebook account is tied to another TurboNet account. Accepting the offer
			// re-sends the attach with the move flag set.
			Alert.Show("Your Facebook user \"" + facebookCredentials.name + "\" is registered with another account. "
				+ "Would you like to move your Facebook user to your current account \"" + MonoSingleton<TurboNet>.instance.user.username
				+ "\" instead? "
				+ "Note that you won't be able to login with your other account if you do this.",
				Alert.Type.YesNo,
				delegate(MessagePopup popup, string action) {
					if(action == "是") {
						MoveCredentials();
					} else {
						// Declining runs AbortLogin directly, which hides the popup, logs out of
						// Facebook and marks the flow done.
						AbortLogin();
					}
				}
			);
			break;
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
	
	void MoveCredentials()
	{
		var turboNet = MonoSingleton<TurboNet>.instance;
		bool moveCredentials = true;
		attachFacebook = new AttachFacebook(
			turboNet.game, turboNet.gameVersion, turboNet.platform,
			turboNet.user, facebookCredentials, moveCredentials,
			delegate(FacebookCredentials credentials) {
				AttachFacebookSuccessful(credentials);
			},
			delegate(ResponseStatus status, string errorMessage) {
				LoginFailed("Your Facebook user couldn't be moved to your current account. Please try again.", errorMessage);
			}
		);
	}
	
	void FetchFacebookFriends()
	{
		// Built for whichever user the previous step produced, and polled by Update.
		fbFriendManager = new FacebookFriendManager(user, null);
		fbFriendManager.StartUpdateFacebookFriends(FacebookFriendsUpdated, FacebookFriendsUpdateFailed);
	}
	
	void FacebookFriendsUpdated(FacebookFriendManager manager, bool friendsChanged)
	{
		fbFriendManager.LogFriends();
		FollowFriends();
	}
	
	void FacebookFriendsUpdateFailed(FacebookFriendManager manager)
	{
		LoginFailed("We couldn't fetch your Facebook friends.");
	}
	
	void FollowFriends()
	{
		followManager = MonoSingleton<TurboNet>.instance.followManager;
		// The follow manager is shared through TurboNet and only gets this user if it has none.
		// That way AbortLogin clears the user only when it is the one set here.
		followManager.SetFacebookFriendManager(fbFriendManager);
		if(followManager.user == null) {
			followManager.user = user;
		}
		
		updatingFollowManager = true;
	}
	
	/// <summary>
	/// Following is best-effort: success means allFollowingsCompleted, and either outcome finishes
	/// the login successfully.
	/// </summary>
	void FollowFriendsCompleted(bool success)
	{
		updatingFollowManager = false;
		
		// Don't abort if setting the followed users failed, since it's not critical.
		if(!success) {
			Debug.LogWarning("Failed to follow Facebook friends right now. Will try again later.");
		}
		
		LoginSuccessful();
	}
	
	void LoginSuccessful()
	{
		Debug.Log("Login successful.");
		done = true;
		onSuccessAction(user, fbFriendManager);
		Destroy(this);
	}
	
	void LoginFailed(string userFriendlyMessage, string errorMessage = null)
	{
		// The log joins the detail on a new line, while the alert shows the friendly text and the
		// detail separately.
		string message = userFriendlyMessage;
		if(errorMessage != null) {
			message += "\n" + errorMessage;
		}
		
		Debug.LogWarning("Login failed: " + message);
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
	
	/// <summary>
	/// Shared teardown for failure, cancel and the declined move. It drops every pollable so Update
	/// stops driving it, and detaches the friend manager from the shared follow manager. It also
	/// logs out of the SDK so the next attempt shows the Facebook popup again.
	/// </summary>
	void AbortLogin()
	{
		activityPopup.Hide();
		
		// Reset the current user.
		if(followManager != null) {
			followManager.SetFacebookFriendManager(null);
			if(followManager.user == user) {
				followManager.user = null;
			}
		}
		
		fbRequestHandler = null;
		loginRequest = null;
		attachFacebook = null;
		fbFriendManager = null;
		followManager = null;
		
		StopListeningToFacebookLogin();
		FacebookSDK.Logout();
		
		done = true;
	}
	
	/// <summary>
	/// Advances whichever asynchronous step is running; a null field means that step is inactive.
	/// </summary>
	void Update()
	{
		if(fbRequestHandler != null) {
			fbRequestHandler.Poll();
		}
		
		if(loginRequest != null) {
			loginRequest.Poll();
		}
		
		if(attachFacebook != null) {
			attachFacebook.Poll();
		}
		
		if(fbFriendManager != null) {
			fbFriendManager.Poll();
		}
		
		if(followManager != null && updatingFollowManager) {
				// UpdateFollowingNow returns at once while a request is outstanding, so calling it
				// every frame starts a batch only after the previous one has answered.
				followManager.UpdateFollowingNow();
				followManager.Poll();
			
				// A failed request ends the wait with success false. FollowManager.Poll has its
				// own retry after a failure.
				if(followManager.allFollowingsCompleted || followManager.lastRequestFailed) {
					FollowFriendsCompleted(followManager.allFollowingsCompleted);
				}
		}
	}
	
	void OnDestroy()
	{
		// Destroying the object before the flow finishes counts as a cancel, so the caller still
		// gets onCanceled.
		if(!done) {
			LoginCanceled("The login game object was destroyed");
		}
	}
}
