/*
 * Account settings menu that shows which of Facebook, Twitter and Google Play are linked, and lets
 * the player connect them, disconnect Facebook or log out. Each connect click creates a
 * TurboNetLoginFlow stored in login, which Update polls every frame until one of its callbacks
 * clears it. Update also compares cached connection flags with the live TurboNet state and redraws
 * the rows only when something has changed. Logging out first forces a synchronization, and the
 * user is disconnected only after it succeeds or after the player agrees to risk losing progress.
 */
using UnityEngine;
using System;
using Drasania.Net;

public class AccountSettingsMenu : Menu
{
	[Serializable]
	public class LoginMethod
	{
		public UILabel label;
		public UIButton button;
		public UISprite icon;
		public UIButton disconnect;
	}

	[SerializeField] private MenuButton disconnectButton;

	[SerializeField] private LoginMethod twitterMethod;
	[SerializeField] private LoginMethod facebookMethod;
	[SerializeField] private LoginMethod vendorSpecificMethod;

	[SerializeField] private UILabel usernameLabel;

	/// <summary>
	/// Nothing in this class sets this to false, so the disconnect button stays hidden.
	/// </summary>
	private bool isDisconnectDisabled = true;

	/// <summary>
	/// Cached state that Update compares against TurboNet each frame to decide whether
	/// UpdateConnectionStatus must run. All of these flags start as false.
	/// </summary>
	private bool isAuthenticated = false;
	private bool isConnectedToFacebook = false;
	private bool isConnectedToTwitter = false;
	private bool isConnectedToVendorSpecific = false;

	TurboNetLoginFlow login = null;
	
	ForcedSynchronization forcedSync = null;
	
	#region Main
	
	private void SetVendorSpecificButtonInfo()
	{
		string spriteName = null;
		// The vendor-specific row always shows the "google" sprite. The row is null-checked here
		// and in UpdateConnectionStatus.
		spriteName = "google";
		if(vendorSpecificMethod != null)
			vendorSpecificMethod.icon.spriteName = spriteName;
	}
	
	protected override void Start()
	{
		disconnectButton.gameObject.SetActive(!isDisconnectDisabled);
		SetVendorSpecificButtonInfo();
		base.Start();
		// Opening the menu while not authenticated starts a login flow at once. The second and
		// third callbacks both call DoBack, so only the first one leaves the menu open.
		PopupLogin();
	}

	private void PopupLogin()
	{
		if(!MonoSingleton<TurboNet>.instance.IsAuthenticated())
		{
			login = new TurboNetLoginFlow(gameObject, "account_settings", delegate() {}, delegate() {DoBack();}, delegate() {DoBack();});
			login.Start();
		}
	}
	
	#endregion Main
	
	private void OnClickConnectFacebook()
	{
		// Facebook counts as connected only when TurboNet has the credentials and the SDK session
		// is valid; otherwise a new login is started even if credentials exist.
		if( MonoSingleton<TurboNet>.instance.IsLoggedIn<FacebookCredentials>() && FacebookSDK.isSessionValid() )
		{
			Debug.Log("Already logged in");
			return;
		}
		
		// The first callback clears login and confirms the link, while the other two only clear
		// it, so Update stops polling either way. The Twitter and Google Play handlers follow the
		// same pattern.
		login = new TurboNetLoginFlow(gameObject, "account_settings",
			delegate()
			{
				login = null;
				Alert.Show("You're now connected with Facebook.", Alert.Type.Ok);
			},
			LoginCancelled,
			LoginCancelled);
		login.showAttachPopup = false;
		login.LoginFacebook ();
	}
	
	private void OnClickConnectTwitter()
	{
		if( MonoSingleton<TurboNet>.instance.IsLoggedIn<TwitterCredentials>() )
		{
			Debug.Log("Already logged in");
			return;
		}
		
		login = new TurboNetLoginFlow(gameObject, "account_settings",
			delegate()
		    {
				login = null;
				Alert.Show("You're now connected with Twitter.", Alert.Type.Ok);
			},
			LoginCancelled,
			LoginCancelled
		);
		login.showAttachPopup = false;
		login.LoginTwitter ();
	}
	
	private void OnClickConnectVendorSpecific()
	{
		if( MonoSingleton<TurboNet>.instance.IsLoggedIn<GooglePlayCredentials>() )
		{
			Debug.Log("Already logged in");
			return;
		}
		
		login = new TurboNetLoginFlow(gameObject, "account_settings",
			delegate()
			{
				login = null;
				Alert.Show("You're now connected with Google Play.", Alert.Type.Ok);
			},
			LoginCancelled,
			LoginCancelled
		);
		login.showAttachPopup = false;
		login.LoginGooglePlay();
	}
	
	void OnClickFindFriend()
	{
		// Pushes the FindFriend popup only for an authenticated user; otherwise the click does
		// nothing.
		if( MonoSingleton<TurboNet>.instance.IsAuthenticated() )
		{
			MonoSingleton<PopupSystem>.instance.Push( "FindFriend" );
		}
	}
	
	private void LoginCancelled()
	{
		login = null;
	}

	private void OnLogoutSyncSuccess()
	{
		// This runs after the forced sync succeeds: it pops the top popup and disconnects the
		// user. Unlike SwapUser, it does not reopen the login flow.
		forcedSync = null;
		MonoSingleton<PopupSystem>.instance.Pop();
		MonoSingleton<TurboNet>.instance.DisconnectUser();
	}
	
	private void OnLogoutSyncFailure( ResponseStatus status, string errorMessage )
	{
		forcedSync = null;
		// Asks whether to log out anyway. Choosing "logout" calls SwapUser, which disconnects and
		// starts a new login flow, while "cancel" keeps the current account.
		Alert.Show( "Could not upload progress!", "Could not upload current progress, logging out now would mean that you might lose some progress.\nDo you still want to log out?", delegate( MessagePopup popup, string action )
		{
			switch( action )
			{
			case "logout":
				SwapUser();
				break;
				
			case "cancel":
				break;
				
			default:
				Debug.LogError( "no action specified for " + action );
				break;
			}
		}, false, "cancel", new Alert.Button("Log out", "logout"), new Alert.Button("Cancel", "cancel") );
	}
	
	private void CancelPopup( ActivityPopup popup )
	{
		// Cancelling the activity popup is treated as a failed sync, so the player gets the same
		// choice to log out anyway.
		OnLogoutSyncFailure( ResponseStatus.FAILED, "Cancelled" );
	}
	
	private void SwapUser()
	{
		MonoSingleton<TurboNet>.instance.DisconnectUser();
		PopupLogin();
	}
	
	private void OnClickSwapUser()
	{
		Alert.Show("Are you sure you want to log out?","All progress will be wiped on this device and you will have to log in again to restore your progress from the cloud.", delegate( MessagePopup popup, string action )
		{
			switch( action )
			{
			case "logout":
				ActivityPopup.Show( "Logout progress", new ActivityPopup.CancelDelegate(CancelPopup) );
				bool doNotAskAndForceSyncRightNow = false;
				// The result of the sync is delivered to OnLogoutSyncSuccess or
				// OnLogoutSyncFailure.
				MonoSingleton<Synchronizer>.instance.ForceSynchronization( doNotAskAndForceSyncRightNow, OnLogoutSyncSuccess, OnLogoutSyncFailure );
				break;
				
			case "cancel":
				break;
				
			default:
				Debug.LogError( "no action specified for " + action );
				break;
			}
		}, false, "cancel", new Alert.Button("Log out", "logout"), new Alert.Button("Cancel", "cancel") );
	}
	
	protected override void Update()
	{
		base.Update();
		
		TurboNet turboNet = MonoSingleton<TurboNet>.instance;
		
		if (login != null)
		{
			login.Poll();
		}
		
		if(forcedSync != null)
		{
			forcedSync.Poll();
		}
		
		// If any cached flag differs from TurboNet, all four flags are refreshed and every row is
		// redrawn.
		if (turboNet.IsAuthenticated() != isAuthenticated ||
		    turboNet.IsLoggedIn<FacebookCredentials>() != isConnectedToFacebook ||
		    turboNet.IsLoggedIn<TwitterCredentials>() != isConnectedToTwitter ||
		    MonoSingleton<TurboNet>.instance.IsLoggedIn<GooglePlayCredentials>() != isConnectedToVendorSpecific
		    )
		{
			isAuthenticated = turboNet.IsAuthenticated();
			isConnectedToFacebook = turboNet.IsLoggedIn<FacebookCredentials>() && FacebookSDK.isSessionValid();
			isConnectedToTwitter = turboNet.IsLoggedIn<TwitterCredentials>();
			isConnectedToVendorSpecific = MonoSingleton<TurboNet>.instance.IsLoggedIn<GooglePlayCredentials>();
			UpdateConnectionStatus();
		}
	}
	
	void UpdateConnectionStatus()
	{
		TurboNet turboNet = MonoSingleton<TurboNet>.instance;
		
		// Each method row shows either its connect button or its linked-account label, never both.
		// The Facebook disconnect button also requires a valid session.
		usernameLabel.gameObject.SetActive( isAuthenticated );
		
		facebookMethod.button.gameObject.SetActive( !isConnectedToFacebook );
		facebookMethod.label.gameObject.SetActive( isConnectedToFacebook );
		facebookMethod.disconnect.gameObject.SetActive( isConnectedToFacebook && FacebookSDK.isSessionValid() );
		
		twitterMethod.button.gameObject.SetActive( !isConnectedToTwitter );
		twitterMethod.label.gameObject.SetActive( isConnectedToTwitter );
		
		if (vendorSpecificMethod != null)
		{
			vendorSpecificMethod.button.gameObject.SetActive( !isConnectedToVendorSpecific );
			vendorSpecificMethod.label.gameObject.SetActive( isConnectedToVendorSpecific );
		}
		
		// Names are read from the credentials only when the matching flag is set, so a hidden
		// label keeps whatever text it had before.
		if (isAuthenticated)
		{
			usernameLabel.text = turboNet.user.username;
			
			if (isConnectedToFacebook)
			{
				facebookMethod.label.text = turboNet.user.GetCredentials<FacebookCredentials>().name;
			}
			
			if (isConnectedToTwitter)
			{
				twitterMethod.label.text = turboNet.user.GetCredentials<TwitterCredentials>().twitterHandle;
			}
			
			if (vendorSpecificMethod != null && isConnectedToVendorSpecific )
			{
				vendorSpecificMethod.label.text = MonoSingleton<TurboNet>.instance.user.GetCredentials<GooglePlayCredentials>().alias;
			}
		}
		
		disconnectButton.gameObject.SetActive( isAuthenticated && !isDisconnectDisabled );
	}
	
	void NotifyIfNoLongerAuthenticated()
	{
		if (!MonoSingleton<TurboNet>.instance.IsAuthenticated())
		{
		}
	}

	void OnClickDisconnectFacebook()
	{
		// On a confirming action, this hard-logs out of Facebook and clears the cached flag so the
		// row switches back to the connect button immediately.
		Alert.Show("Would you like to disconnect your account from Facebook?", Alert.Type.YesNo, delegate(MessagePopup popup, string action) 
		{
			if( action == "是" )
			{
				MonoSingleton<TurboNet>.instance.LogOutHard<FacebookCredentials>();
				isConnectedToFacebook = false;
				UpdateConnectionStatus();
			}
		});
	}

	void OnClickDisconnect()
	{
		Alert.Show("Disconnecting is disabled.", Alert.Type.Ok);
	}
}
