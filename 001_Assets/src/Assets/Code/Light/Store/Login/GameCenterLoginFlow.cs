/*
 * Connects Game Center authentication to the shared id-provider login flow. The static Login adds
 * the flow as a component on a GameObject and starts it. LoginToProvider then either goes straight
 * to the success path if the local player is already authenticated, or registers callbacks on
 * GameService.Manager and asks for authentication. On success, the player's identifier and alias
 * become GameCenterCredentials and are handed to LoginTurboNetUser. On failure, the message is
 * sorted into a cancellation or an error. CreateAttach and CreateLogin supply the Game Center
 * request objects, and the login posts to "login/gamecenter".
 */
using UnityEngine;
using System;
using Drasania.Net;

public class GameCenterLoginFlow : IdProviderLoginFlow<GameCenterCredentials>
{
    protected override AttachIdProvider<GameCenterCredentials> CreateAttach(string game, string gameVersion, string platform, User user, GameCenterCredentials credentials, AttachIdProvider<GameCenterCredentials>.FinishedDelegate onFinish, AttachIdProvider<GameCenterCredentials>.FailedDelegate onFail)
    {
        return new AttachGameCenter(game, gameVersion, platform, user, credentials, onFinish, onFail);
    }

    protected override IdProviderLogin<GameCenterCredentials> CreateLogin(string game, string gameVersion, string platform, GameCenterCredentials credentials, Drasania.Net.AbstractLogin<IdProviderCredentials, User>.LoginFinishedDelegate onFinish, Drasania.Net.AbstractLogin<IdProviderCredentials, User>.LoginFailedDelegate onFail)
    {
        return new IdProviderLogin<GameCenterCredentials>("login/gamecenter", game, gameVersion, platform, credentials, onFinish, onFail);
    }

    protected override string GetProviderName()
    {
        return "Game Center";
    }

    public static GameCenterLoginFlow Login(GameObject attachee, SharedActivityPopup activityPopup, Action<User, DummyFriendManager> onSuccess, Action onFailed = null, Action onCanceled = null)
    {
        // The flow lives as a component on the attachee, and activityPopup is assigned before
        // Login runs so it is in place from the start.
        GameCenterLoginFlow flow = attachee.AddComponent<GameCenterLoginFlow>();
        flow.activityPopup = activityPopup;
        flow.Login(onSuccess, onFailed, onCanceled);

        return flow;
    }

    protected override void LoginToProvider()
    {
        // When the player is already authenticated, no handlers are registered and loginSuccessful
        // runs synchronously.
        if (GameService.Binding.isPlayerAuthenticated)
        {
            loginSuccessful();
        }
        else
        {
            // Handlers are set before AuthenticateLocalPlayer, so a callback raised during that
            // call still reaches this flow.
            GameService.Manager.playerAuthenticated = loginSuccessful;
            GameService.Manager.playerFailedToAuthenticate = loginFailed;
            GameService.Binding.AuthenticateLocalPlayer();
        }
    }

    private void loginSuccessful()
    {
        // Both handlers are cleared first, so a later authentication round does not call back into
        // this flow.
        GameService.Manager.playerAuthenticated = null;
        GameService.Manager.playerFailedToAuthenticate = null;

        // The success callback alone is not trusted: the flag is checked again. This message
        // contains no "cancel" text, so it ends up as a failure, not a cancellation.
        if (!GameService.Binding.isPlayerAuthenticated)
        {
            loginFailed("Success, but not authenticated");
            return;
        }
        GameCenterCredentials playerGameCenterCredentials = new GameCenterCredentials(GameService.Binding.playerIdentifier, GameService.Binding.playerAlias);
        LoginTurboNetUser(playerGameCenterCredentials);
    }

    private void loginFailed(string errorMessage)
    {
        GameService.Manager.playerAuthenticated = null;
        GameService.Manager.playerFailedToAuthenticate = null;

        // The Contains checks match either spelling anywhere in the text. For example, "User
        // cancelled" leads to LoginCanceled and "timeout" leads to LoginFailed.
        if (errorMessage == "cancelled" || errorMessage == "canceled" || errorMessage.Contains("cancelled") || errorMessage.Contains("canceled"))
        {
            LoginCanceled("User canceled " + GetProviderName() + " login.");
        }
        else
        {
            // Only a generic message is shown, and the provider's own error text is not passed on.
            LoginFailed("We couldn't log you in with " + GetProviderName() + ". Please try again.", null);
        }
    }

    protected override void LogOut()
    {
        GameService.Binding.Logout();
    }
}
