using UnityEngine;
using System;
using Drasania.Net;

#if UNITY_ANDROID
//This is so the file gets compiled when we make the packages (the files which reference specific turbonet functions are excluded)
public class GooglePlayLoginFlow : IdProviderLoginFlow<GooglePlayCredentials>
{
    protected override AttachIdProvider<GooglePlayCredentials> CreateAttach(string game, string gameVersion, string platform, User user, GooglePlayCredentials credentials, AttachIdProvider<GooglePlayCredentials>.FinishedDelegate onFinish, AttachIdProvider<GooglePlayCredentials>.FailedDelegate onFail)
    {
        return new AttachGooglePlay(game, gameVersion, platform, user, credentials, onFinish, onFail);
    }

    protected override IdProviderLogin<GooglePlayCredentials> CreateLogin(string game, string gameVersion, string platform, GooglePlayCredentials credentials, Drasania.Net.AbstractLogin<IdProviderCredentials, User>.LoginFinishedDelegate onFinish, Drasania.Net.AbstractLogin<IdProviderCredentials, User>.LoginFailedDelegate onFail)
    {
        return new IdProviderLogin<GooglePlayCredentials>("login/googleplay", game, gameVersion, platform, credentials, onFinish, onFail);
    }

    protected override string GetProviderName()
    {
        return "Google Play";
    }

    public static GooglePlayLoginFlow Login(GameObject attachee, SharedActivityPopup activityPopup, Action<User, DummyFriendManager> onSuccess, Action onFailed = null, Action onCanceled = null)
    {
        GooglePlayLoginFlow flow = attachee.AddComponent<GooglePlayLoginFlow>();
        flow.activityPopup = activityPopup;
        flow.Login(onSuccess, onFailed, onCanceled);

        return flow;
    }

    protected override void LoginToProvider()
    {
        if (GameService.Binding.isPlayerAuthenticated)
        {
            loginSuccessful();
        }
        else
        {
            GameService.Manager.playerAuthenticated = loginSuccessful;
            GameService.Manager.playerFailedToAuthenticate = loginFailed;
            GameService.Binding.AuthenticateLocalPlayer();
        }
    }

    private void loginSuccessful()
    {
        GameService.Manager.playerAuthenticated = null;
        GameService.Manager.playerFailedToAuthenticate = null;

        if (!GameService.Binding.isPlayerAuthenticated)
        {
            loginFailed(Language.Get("GoogleloginSuccessful"));
            return;
        }
        GooglePlayCredentials playerGooglePlayCredentials = new GooglePlayCredentials(GameService.Binding.playerIdentifier, GameService.Binding.playerAlias);
        LoginTurboNetUser(playerGooglePlayCredentials);
    }

    private void loginFailed(string errorMessage)
    {
        GameService.Manager.playerAuthenticated = null;
        GameService.Manager.playerFailedToAuthenticate = null;

        if (errorMessage == "cancelled" || errorMessage == "canceled" || errorMessage.Contains("cancelled") || errorMessage.Contains("canceled"))
        {
            LoginCanceled(GetProviderName() + Language.Get("GoogleloginCancel"));
        }
        else
        {
            LoginFailed(GetProviderName() + Language.Get("GoogleloginFailed"), errorMessage);
        }
    }

    protected override void LogOut()
    {
        GameService.Binding.Logout();
    }
}
#endif
