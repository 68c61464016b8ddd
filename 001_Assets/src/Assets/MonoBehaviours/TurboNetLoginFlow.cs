/*
 * Runs an online login as a chain of callbacks. The player picks Facebook, Twitter or Google Play,
 * and the profile is downloaded. A nation and region come from that profile or from a picker shown
 * after country detection, and a username is saved if the user has none. The user is then
 * connected, progress is force-synchronized and onSuccess runs. Network failures go through
 * AlertRetry, which re-runs the failed step or ends the login. The owner must call Poll regularly,
 * because it is what advances the pending client and synchronization requests.
 */
using UnityEngine;
using Drasania.Net;
using System;

public class TurboNetLoginFlow : Pollable {
    /// <summary>
    /// One spinner shared by every step: each step shows it with its own text and cancel action,
    /// and hides it before opening a popup or alert.
    /// </summary>
    private SharedActivityPopup activityPopup = new SharedActivityPopup();
    private System.Action onSuccess;
    private System.Action onFailure;
    private System.Action onCancelled;
    private GameObject attachee;
    
    private User user;
    private FacebookFriendManager fbFriendManager;
    private TwitterFriendManager twFriendManager;
    private DummyFriendManager gpFriendManager;
    private Nation nation;
    private Region region;
    private PublicProfile profile;
    /// <summary>
    /// Created lazily with ?? in LoadProfile, OnClickUsernameDone and SynchronizeProgress so that
    /// consecutive steps reuse one instance; it is reset to null after a username-save failure and
    /// in AbortLogin, so the next step builds a fresh one.
    /// </summary>
    private AuthenticatedClient client;
    private ForcedSynchronization forcedSync;
    /// <summary>
    /// Decides where failure and cancellation lead: once the first popup has been shown, they
    /// reopen it instead of calling onFailure or onCancelled; StartExt never shows it, so this
    /// stays false on that path.
    /// </summary>
    private bool didOpenLoginFlowFirst;
    private string openedFromMenu;
    /// <summary>
    /// Built by TrackLoginStart, e.g. openedFromMenu "settings" with no authentication on a first
    /// attempt gives "login.from_settings.first".
    /// </summary>
    private string loginType;
    private string loginStage;
    public bool showAttachPopup = true;
    
    /// <summary>
    /// When true, FinishLoginFlow calls onSuccess directly and showAttachPopup is never consulted.
    /// </summary>
    public bool removeui_support = true;

    public TurboNetLoginFlow(GameObject attachee, string openedFromMenu, System.Action onSuccess, System.Action onFailure, System.Action onCancelled) {
        this.openedFromMenu = openedFromMenu;
        this.onSuccess = onSuccess;
        this.onFailure = onFailure;
        this.onCancelled = onCancelled;
        this.attachee = attachee;
    }

    /// <summary>
    /// Goes straight to Google Play without the first popup, so a failure or cancellation reaches
    /// the caller's onFailure or onCancelled.
    /// </summary>
    public void StartExt() {
        LoginGooglePlay();
    }

    public void Start() {
        OpenLoginFlowFirst(false);
    }

	private void OpenLoginFlowFirst(bool didFailOrCancel) {
		PopupSystem popupSystem = PopupSystem.instance;
        TrackLoginStart(didFailOrCancel);
        LoginFlowFirst popup = popupSystem.CreatePopup<LoginFlowFirst>("LoginFlowFirst");
        popup.onClickFacebook = LoginFacebook;
        popup.onClickTwitter = LoginTwitter;
        popup.onClickGooglePlay = LoginGooglePlay;
        // AbortLogin runs before the caller's callback, so provider sessions and flow state are
        // already cleared when onCancelled sees them.
        popup.onClickCancel = () => { AbortLogin(); if (onCancelled != null) onCancelled(); };
        popupSystem.Push(popup);
        didOpenLoginFlowFirst = true;
    }

    private void TrackLoginStart(bool didFailOrCancel) {
        TurboNet turboNet = TurboNet.instance;
        Analytics analytics = Analytics.instance;

        string action = null;
        // An authenticated session gives "add" if it is intact and "recover" if not; without one,
        // "restart" after a failure or cancel, otherwise "first".
        if(turboNet.IsAuthenticated()) {
            action = turboNet.IsAuthenticationIntact() ? "add" : "recover";
        } else {
            action = didFailOrCancel ? "restart" : "first";
        }

        loginType = "login.from_" + openedFromMenu + "." + action;
    }

    private void TrackLoginStage(string stage) {
        // Builds loginType on demand for the StartExt path, where TrackLoginStart has not run.
        if(loginType == null) TrackLoginStart(false);
        loginStage = stage;
    }

    public void LoginFacebook() {
        TrackLoginStage("facebook");
        // The provider flow hands back the user and its friend manager, which are kept for
        // LoginSuccessful; failure and cancel both go through AbortLogin.
        FacebookLoginFlow.Login(attachee, activityPopup,
            (User user, FacebookFriendManager fbFriendManager) => {
                this.user = user;
                this.fbFriendManager = fbFriendManager;
                LoginMethodFinished();
            },
            LoginFailed,
            LoginCancelled
        );
    }
    public void LoginTwitter() {
        TrackLoginStage("twitter");
        TwitterLoginFlow.Login(attachee, activityPopup,
            (User user, TwitterFriendManager twFriendManager) => {
                this.user = user;
                this.twFriendManager = twFriendManager;
                LoginMethodFinished();
            },
            LoginFailed,
            LoginCancelled
        );
    }
    public void LoginGooglePlay() {
        TrackLoginStage("googleplay");
        GooglePlayLoginFlow.Login(attachee, activityPopup,
            (User user, DummyFriendManager gpFriendManager) => {
                this.user = user;
                this.gpFriendManager = gpFriendManager;
                LoginMethodFinished();
            },
            LoginFailed,
            LoginCancelled
        );
    }

    private void LoginMethodFinished() {
        TrackLoginStage("load_profile");
        LoadProfile();
    }

    private void LoadProfile() {
        TurboNet turboNet = TurboNet.instance;
        // Reuses a client left by an earlier step, otherwise builds one from TurboNet's game,
        // version and platform settings and the user just logged in.
        client = client ?? new AuthenticatedClient(turboNet.game, turboNet.gameVersion, turboNet.platform, "0.6", user);

        // The local profile is passed to GetUserData, and its nation afterwards decides whether
        // nation selection can be skipped.
        profile = PublicProfile.GetMe();
        activityPopup.Show(Language.Get("LoadingYourProfile"), LoginCancelled);

        client.GetUserData((Synchronizable[] synchronizables) => {
            // A downloaded profile that already has a nation reuses its nation and region
            // directly; otherwise the country is detected before the nation picker opens.
            if(profile.nation != null) {
                OnClickNationDone(profile.nation, profile.region);
            } else {
                DetectCountry();
            }
        }, (ResponseStatus status, string errorMessage) => {
            activityPopup.Hide();
			// Retry re-runs LoadProfile, which keeps the existing client.
			AlertRetry(status, Language.Get("DownloadProfileFailed"), errorMessage, LoadProfile);
        }, profile);
    }

    private void DetectCountry() {
        TrackLoginStage("detect_country");
        // Locating only happens when no country code is cached; cancelling it stops the locating
        // in progress before aborting the login.
        if(string.IsNullOrEmpty(CountryDetection.instance.countryCode)) {
            activityPopup.Show(Language.Get("LocatingCountry"), () => {
                CountryDetection.instance.StopLocating();
                LoginCancelled();
			});
			CountryDetection.instance.LocateNow(() => {
				activityPopup.Hide();
				OpenLoginFlowNation();
            });
        } else {
			activityPopup.Hide();
			OpenLoginFlowNation();
        }
    }

    private void OpenLoginFlowNation() {
		PopupSystem popupSystem = PopupSystem.instance;
        TrackLoginStage("select_nation");
        LoginFlowNation popup = popupSystem.CreatePopup<LoginFlowNation>("LoginFlowNation");
		popup.onClickDone = OnClickNationDone;
		popup.onClickCancel = LoginCancelled;
		popupSystem.Push(popup);
    }

    /// <summary>
    /// Also reached from LoadProfile with the stored values, skipping the picker; the fields feed
    /// LoginSuccessful, while the profile copy is what SetUserData uploads.
    /// </summary>
    private void OnClickNationDone(Nation nation, Region region) {
        this.nation = nation;
        this.region = region;
        profile.nation = nation;
        profile.region = region;

        // If we already have a username on TurboNet (eg. from Twitter or Game Center alias), we don't need to ask for one
        if(user.username == null) {
            activityPopup.Hide();
            TrackLoginStage("select_username");
            OpenLoginFlowUsername();
        } else {
            OnClickUsernameDone(user.username);
        }
    }

    private void OpenLoginFlowUsername() {
        PopupSystem popupSystem = PopupSystem.instance;
        LoginFlowUsername popup = popupSystem.CreatePopup<LoginFlowUsername>("LoginFlowUsername");

        // Use the users existing Twitter or Game Center username if they have one
        TwitterCredentials twitterCredentials = user.GetCredentials<TwitterCredentials>();
        GameCenterCredentials gameCenterCredentials = user.GetCredentials<GameCenterCredentials>();
        // A Twitter handle takes precedence over a Game Center alias; with neither, no default
        // text is set.
        if(twitterCredentials != null) {
            popup.SetDefaultText(twitterCredentials.twitterHandle);
        } else if(gameCenterCredentials != null) {
            popup.SetDefaultText(gameCenterCredentials.alias);
        }

		popup.onClickDone = OnClickUsernameDone;
		popup.onClickCancel = LoginCancelled;
		popupSystem.Push(popup);
    }

    /// <summary>
    /// Saving is two requests, UpdateUser then SetUserData with the profile; user.username changes
    /// only after both succeed.
    /// </summary>
    private void OnClickUsernameDone(string username) {
        TurboNet turboNet = TurboNet.instance;
        client = client ?? new AuthenticatedClient(turboNet.game, turboNet.gameVersion, turboNet.platform, "0.6", user);

        activityPopup.Show(Language.Get("Savingyourusername"), LoginCancelled);
        client.UpdateUser(username, () => {
            client.SetUserData(() => {
                user.username = username;
                LoginSuccessful();
            }, (ResponseStatus status, string message) => {
                activityPopup.Hide();
				// Dropping the client makes the next attempt create a new one.
				client = null;
				AlertRetry(status, Language.Get("Failedtosaveyourusername"), message, OpenLoginFlowUsername);
            }, profile);
        }, (ResponseStatus status, string message) => {
            activityPopup.Hide();
            client = null;
            // For this status the username popup is reopened with a plain alert on top, instead of
            // the retry prompt used for other errors.
            if(status == ResponseStatus.BELONGS_TO_OTHER_USER) {
                OpenLoginFlowUsername();
                Alert.Show(Language.Get("TurboLoginFlowAlert1"), Alert.Type.Ok, (Alert.Delegate)null);
            } else {
				AlertRetry(status, Language.Get("Failedtosaveyourusername"), message, OpenLoginFlowUsername);
            }
        });
    }
	
    private void OpenLoginFlowAttach(System.Action onClickDone) {
        PopupSystem popupSystem = PopupSystem.instance;
        LoginFlowAttach popup = popupSystem.CreatePopup<LoginFlowAttach>("LoginFlowAttach");
        popup.Init(openedFromMenu);
        popup.onClickDone = onClickDone;
        popupSystem.Push(popup);
    }

    /// <summary>
    /// Shows a Yes/No error whose text always comes from the ConnectionFailedText string with a
    /// blank detail; it runs onRetry on the matching action, otherwise onCancel, or LoginFailed
    /// when none was given.
    /// </summary>
    private void AlertRetry(ResponseStatus status, string userFriendlyMessage, string errorMessage, System.Action onRetry, System.Action onCancel = null) {
        switch(status) {
            case ResponseStatus.WWW_ERROR:
                userFriendlyMessage = "It looks like you don't have an Internet connection.";
                break;
            default:
                errorMessage = status + ": " + errorMessage;
                break;
        }
        userFriendlyMessage = Language.Get("ConnectionFailedText");
        errorMessage = " ";
        Alert.ShowError(userFriendlyMessage, errorMessage, Alert.Type.YesNo, (popup, action) => {
            // Only this exact action string counts as retry; any other action is treated as
            // declining.
            if (action == "是") {
                onRetry();
            } else {
                if (onCancel == null) LoginFailed();
                else onCancel();
            }
        });
    }

    private void LoginSuccessful() {
        TurboNet turboNet = TurboNet.instance;
        Analytics analytics = Analytics.instance;

        // Each manager was stored by its provider's success callback, and AbortLogin clears all
        // three, so a failed attempt leaves none behind.
        if(fbFriendManager != null) turboNet.SetFacebookFriendManager(fbFriendManager, true);
        if(twFriendManager != null) turboNet.SetTwitterFriendManager(twFriendManager, true);
        if(gpFriendManager != null) turboNet.SetGooglePlayFriendManager(gpFriendManager, true);

        turboNet.ConnectUser(user);
        // The connected user is copied into the local profile together with the chosen nation and
        // region, then saved.
        PublicProfile me = PublicProfile.GetMe();
        me.CopyFromUser(turboNet.user);
        me.nation = nation;
        me.region = region;
        me.UpdateModificationDateAndSave();

        GameAchievements.LoginTurboNet();

        TrackLoginStage("synchronize");
        SynchronizeProgress();
    }

    private void SynchronizeProgress() {
        TurboNet turboNet = TurboNet.instance;
        client = client ?? new AuthenticatedClient(turboNet.game, turboNet.gameVersion, turboNet.platform, "0.6", user);

        // A null cancel action means the spinner offers no way to abort synchronization.
        activityPopup.Show(Language.Get("Synchronizing"), null);

        // Some things might not exist yet, eg. if login was performed before the minigame played, so ensure they exist
        PublicProfile me = PublicProfile.GetMe();
        // These must exist before synchronizing, because the reward code below reads
        // PrivateProfile.instance and Purchases.instance.
        PrivateProfile.EnsureExistance();
        AchievementSystem.EnsureExistance();
        TurboNet.instance.EnsureJamManagerExists();
        Purchases.EnsureExistance();

        bool synchronizeTurboCloud = true;
        forcedSync = Synchronizer.instance.ForceSynchronization(synchronizeTurboCloud, () => {
            // Did login give a reward?
            PrivateProfile privateProfile = PrivateProfile.instance;
            Purchases purchases = Purchases.instance;
            bool changedPrivateProfile = false;
            // Each provider the user is logged in with grants 5 free rockets once, guarded by its
            // own PrivateProfile flag; e.g. Facebook and Twitter with neither flag set give two
            // grants, 10 rockets.
            if(user.IsLoggedIn<FacebookCredentials>()) {
                if(!privateProfile.gotFacebookRockets) {
                    privateProfile.gotFacebookRockets = true;
                    privateProfile.UpdateModificationDateAndSave();
                    purchases.AddFreeRockets(5, "facebook_login");
                    purchases.Save();
                    changedPrivateProfile = true;
                }
            }
            if(user.IsLoggedIn<TwitterCredentials>()) {
                if(!privateProfile.gotTwitterRockets) {
                    privateProfile.gotTwitterRockets = true;
                    privateProfile.UpdateModificationDateAndSave();
                    purchases.AddFreeRockets(5, "twitter_login");
                    purchases.Save();
                    changedPrivateProfile = true;
                }
            }
            if(user.IsLoggedIn<GameCenterCredentials>()) {
                if(!privateProfile.gotGameCenterRockets) {
                    privateProfile.gotGameCenterRockets = true;
                    privateProfile.UpdateModificationDateAndSave();
                    purchases.AddFreeRockets(5, "game_center_login");
                    purchases.Save();
                    changedPrivateProfile = true;
                }
            }
            if(user.IsLoggedIn<GooglePlayCredentials>()) {
                if(!privateProfile.gotGooglePlayRockets) {
                    privateProfile.gotGooglePlayRockets = true;
                    privateProfile.UpdateModificationDateAndSave();
                    purchases.AddFreeRockets(5, "google_play_login");
                    purchases.Save();
                    changedPrivateProfile = true;
                }
            }

            // Also update to turbo cloud if did add rockets
            if(changedPrivateProfile) {
                if(DebugSettings.instance.syncWithTurboCloud) {
                    client.SetUserData(() => {}, (ss, m) => {}, PrivateProfile.instance);
                    client.SetUserData(() => {}, (ss, m) => {}, Purchases.instance);
                }
            }

            FinishLoginFlow();
        }, (ResponseStatus status, string message) => {
            activityPopup.Hide();
            // Declining the retry calls FinishLoginFlow rather than LoginFailed, so the login
            // still counts as successful after a failed synchronization.
            AlertRetry(status, Language.Get("SynchronizingFailed"), message, SynchronizeProgress, FinishLoginFlow);
        }, null);
    }

    private void FinishLoginFlow() {
        activityPopup.Hide();
        // Show the "here are your progress transitions" popup if it's not suppressed
        if(removeui_support) {
            if(onSuccess != null) onSuccess();
        } else {
            if(showAttachPopup) {
                OpenLoginFlowAttach(onSuccess);
            } else {
                if(onSuccess != null) onSuccess();
            }
        }
    }

    /// <summary>
    /// LoginFailed and LoginCancelled differ only in which caller callback they reach when the
    /// first popup was never shown.
    /// </summary>
    private void LoginFailed() {
        Analytics analytics = Analytics.instance;
        AbortLogin();
        if(didOpenLoginFlowFirst) OpenLoginFlowFirst(true);
        else if(onFailure != null) onFailure();
    }

    private void LoginCancelled() {
        Analytics analytics = Analytics.instance;
        AbortLogin();
        if(didOpenLoginFlowFirst) OpenLoginFlowFirst(true);
        else if(onCancelled != null) onCancelled();
    }

    /// <summary>
    /// Logs out the Facebook and Twitter SDK sessions the user holds, while user and profile stay
    /// as they are.
    /// </summary>
    private void AbortLogin() {
        activityPopup.Hide();
        client = null;
        forcedSync = null;
        if(user != null) {
            if(user.IsLoggedIn<FacebookCredentials>()) {
                FacebookSDK.Logout();
            }
            if(user.IsLoggedIn<TwitterCredentials>()) {
                TwitterSDK.Logout();
            }
        }
        nation = null;
        region = null;
        fbFriendManager = null;
        twFriendManager = null;
        gpFriendManager = null;
    }

    /// <summary>
    /// Drives the active client and forced synchronization; both are null when idle, so calling
    /// Poll then does nothing.
    /// </summary>
    public void Poll() {
        if(client != null) {
            client.Poll();
        }
        if(forcedSync != null) {
            forcedSync.Poll();
        }
    }

}
