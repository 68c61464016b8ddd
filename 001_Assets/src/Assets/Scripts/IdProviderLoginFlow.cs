/*
 * Drives a login through an external identity provider and then a TurboNet login or account
 * attach, reporting one outcome to callbacks supplied by the caller. A subclass starts the
 * provider step from LoginToProvider and hands the resulting credentials to LoginTurboNetUser. If
 * TurboNet is already authenticated, the user is asked to attach them to the current account;
 * otherwise a login is created. Update polls the pending login, attach or friend manager each
 * frame, and their callbacks end in success, failure or cancel. Each ending destroys the
 * component, and the done flag keeps OnDestroy from aborting a finished flow again.
 */
using UnityEngine;
using System;

using Drasania.Net;

public abstract class IdProviderLoginFlow<Credentials> : MonoBehaviour where Credentials : IdProviderCredentials {

    public SharedActivityPopup activityPopup { get; set; }
    
    private Action<User, DummyFriendManager> onSuccessAction;
    private Action onFailedAction;
    private Action onCanceledAction;
    
    /// <summary>
    /// Set to true once the flow has ended. OnDestroy aborts only while it is false, so destroying
    /// the component mid-flow still hides the popup and logs out.
    /// </summary>
    private bool done = false;
    
    private User user;
    private DummyFriendManager friendManager;
    /// <summary>
    /// Update polls login, attach and friendManager only while they are non-null, and the callbacks
    /// null them to stop further polling.
    /// </summary>
    private IdProviderLogin<Credentials> login;
    private AttachIdProvider<Credentials> attach;

    protected abstract AttachIdProvider<Credentials> CreateAttach(string game, string gameVersion, string platform, User user, Credentials credentials, AttachIdProvider<Credentials>.FinishedDelegate onFinish, AttachIdProvider<Credentials>.FailedDelegate onFail);
    protected abstract IdProviderLogin<Credentials> CreateLogin(string game, string gameVersion, string platform, Credentials credentials, AbstractLogin<IdProviderCredentials, User>.LoginFinishedDelegate onFinish, AbstractLogin<IdProviderCredentials, User>.LoginFailedDelegate onFail);

    protected abstract string GetProviderName();
    protected abstract void LoginToProvider();
    protected abstract void LogOut();

    /// <summary>
    /// This is the entry point for subclasses. It logs out of TurboNet first, resets done, and
    /// stores the three callbacks for the later outcome. It then shows a cancellable activity popup
    /// and starts the provider step.
    /// </summary>
    protected void Login(Action<User, DummyFriendManager> onSuccess, Action onFailed, Action onCanceled) {
        // Make sure we're logged out when starting a new attempt.
        MonoSingleton<TurboNet>.instance.LogOut<Credentials>();

        Debug.Log("Logging in with " + GetProviderName());

        done = false;
        
        onSuccessAction = onSuccess;
        onFailedAction = onFailed;
        onCanceledAction = onCanceled;

        // Google Play error shows up on second attempt to show their activity popup,
        // hence we use semi generic "Loading..." text.
        if (string.Compare(GetProviderName(), "Google Play") == 0) {
            activityPopup.Show(Language.Get("Loading"), () => { LoginCanceled("User closed activity popup."); });
        } else { 
            activityPopup.Show("Connecting with " + GetProviderName(), () => { LoginCanceled("User closed activity popup."); });
        }

        LoginToProvider();
    }
    
    /// <summary>
    /// Called with the provider credentials once the provider step succeeds. The branch taken
    /// depends on whether TurboNet already has an authenticated user.
    /// </summary>
    protected void LoginTurboNetUser(Credentials credentials) {
        done = false;

        if (MonoSingleton<TurboNet>.instance.IsAuthenticated()) {
            // If the user is already authenticated, we attach the new credentials.
            string alias = credentials.alias;
            Alert.Show("Connect with " + credentials.providerName,
                       "Are you sure you want to connect " + alias + " to your account " + MonoSingleton<TurboNet>.instance.user.username + "?", 
                       Alert.Type.YesNo,
                       (MessagePopup popup, string action) => {
                           // Only an action equal to this literal attaches the credentials. Any
                           // other popup action cancels the whole flow.
                           if (action == "是") {
                               Debug.Log("Attach " + credentials.providerName + " to the current account.");
                               attach = CreateAttach(MonoSingleton<TurboNet>.instance.game, MonoSingleton<TurboNet>.instance.gameVersion, MonoSingleton<TurboNet>.instance.platform, MonoSingleton<TurboNet>.instance.user, credentials, AttachSuccessful, AttachFailed);
                           } else {
                               LoginCanceled("User didn't want to attach " + credentials.providerName);
                           }
                       });
        } else {
            // Otherwise we try to find a user matching the credentials and login.
            login = CreateLogin(MonoSingleton<TurboNet>.instance.game, MonoSingleton<TurboNet>.instance.gameVersion, MonoSingleton<TurboNet>.instance.platform, credentials, TurboNetLoginSuccessful, TurboNetLoginFailed);
        }
    }

    /// <summary>
    /// Order matters here. AbortLogin sets done before Destroy, so OnDestroy does not abort a
    /// second time, and the failure callback runs before the error alert appears. errorMessage is
    /// appended to the logged text only when it is non-null.
    /// </summary>
    protected void LoginFailed(string userFriendlyMessage, string errorMessage = null) {
        string errorString = userFriendlyMessage;
        if (errorMessage != null) {
            errorString += "\n" + errorMessage;
        }
        Debug.LogWarning("Login failed: " + errorString);

        AbortLogin();
        
        if (onFailedAction != null) {
            onFailedAction();
        }
        
        Alert.ShowError( userFriendlyMessage, errorMessage, Alert.Type.Ok, null );
        Destroy(this);
    }
    
    protected void LoginCanceled(string cancelMessage) {
        Debug.Log("Login canceled: " + cancelMessage);
  
        AbortLogin();
        
        if (onCanceledAction != null) {
            onCanceledAction();
        }
        Destroy(this);
    }

    private void TurboNetLoginSuccessful(User user) {
        login = null;
        this.user = user;
        
        FetchFriends();
    }
    
    /// <summary>
    /// Maps the server status to a user message. USER_MESSAGE shows the server's own text,
    /// BELONGS_TO_OTHER_USER shows a localized same-name message, and every other status shows the
    /// generic connection failure.
    /// </summary>
    private void TurboNetLoginFailed(ResponseStatus status, string errorMessage) {
        switch (status) {
            case ResponseStatus.BELONGS_TO_OTHER_USER:
                LoginFailed(Language.Get("SameUserName"));
                break;
            case ResponseStatus.USER_MESSAGE:
                LoginFailed(errorMessage);
                break;
            case ResponseStatus.WWW_ERROR:
                LoginFailed(Language.Get("ConnectionFailedText"));
                break;
            default:
                LoginFailed(Language.Get("ConnectionFailedText"));
                break;
        }
    }

    private void AttachSuccessful(Credentials credentials) {
        attach = null;
        User currentUser = MonoSingleton<TurboNet>.instance.user;
        // Builds the result user from the fields of the currently logged-in account, combined with
        // the newly attached credentials.
        user = new User(currentUser.userId, currentUser.password, currentUser.username, currentUser.name, credentials);
        
        FetchFriends();
    }

    private void AttachFailed(Credentials credentials, ResponseStatus status, string errorMessage) {
        switch (status) {
            // Unlike a failed login, an attach that belongs to another user reports the generic
            // connection failure text.
            case ResponseStatus.BELONGS_TO_OTHER_USER:
                LoginFailed(Language.Get("ConnectionFailedText"));
                break;
            case ResponseStatus.USER_MESSAGE:
                LoginFailed(errorMessage);
                break;
            case ResponseStatus.WWW_ERROR:
                LoginFailed(Language.Get("ConnectionFailedText"));
                break;
            default:
                LoginFailed(Language.Get("ConnectionFailedText"));
                break;
        }
    }

    /// <summary>
    /// No friends are actually fetched. A manager is created for the user and success is reported
    /// at once with friendsChanged set to true.
    /// </summary>
    private void FetchFriends() {
        friendManager = new DummyFriendManager(user);
        
        Debug.Log("Skip fetching friends for now.");
        this.FriendsUpdated(this.friendManager, true);
    }

    /// <summary>
    /// This is the final success step. done is set before Destroy, so OnDestroy leaves the TurboNet
    /// session and provider login in place.
    /// </summary>
    private void FriendsUpdated(DummyFriendManager manager, bool friendsChanged) {
        Debug.Log(GetProviderName() + " login successful.");
        done = true;
        onSuccessAction(user, friendManager);
        Destroy(this);
    }
    
    private void FriendsUpdateFailed(DummyFriendManager manager) {
        LoginFailed(Language.Get("GetFriends"));
    }
    
    /// <summary>
    /// Shared teardown for failure, cancel and unfinished destruction. It hides the popup, drops
    /// pending requests so Update stops polling them, logs out of the provider and marks the flow
    /// finished.
    /// </summary>
    private void AbortLogin() {
        activityPopup.Hide();
        
        login = null;
        attach = null;
        friendManager = null;
        
        LogOut();
        
        done = true;
    }
    
    void Update () {
        if (login != null) {
            login.Poll();
        }
        if (attach != null) {
            attach.Poll();
        }
        if (friendManager != null) {
            friendManager.Poll();
        }
    }

    /// <summary>
    /// Covers the component being destroyed before any outcome is reached. In that case only the
    /// teardown runs and none of the three callbacks is invoked.
    /// </summary>
    void OnDestroy() {
        if (!done) {
            AbortLogin();
        }
    }

}
