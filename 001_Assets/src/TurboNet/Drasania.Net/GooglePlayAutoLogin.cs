/*
 * Adapts the generic auto-login to Google Play. AuthenticateWithProvider registers one-shot
 * success and failure handlers on GameService.Manager and then starts authentication.
 * VerifyCredentials reports the provider's current state, which the base class compares with the
 * stored credentials. CreateLogin posts to "login/googleplay".
 */
using UnityEngine;

namespace Drasania.Net
{
    public class GooglePlayAutoLogin : IdProviderAutoLogin<GooglePlayCredentials, IdProviderLogin<GooglePlayCredentials>>
    {
        protected override string autoLoginName
        {
            get
            {
                return "Google Play";
            }
        }

        protected override IdProviderLogin<GooglePlayCredentials> CreateLogin(string game, string gameVersion, string platform, GooglePlayCredentials credentials, AbstractLogin<IdProviderCredentials, User>.LoginFinishedDelegate onFinish, AbstractLogin<IdProviderCredentials, User>.LoginFailedDelegate onFail)
        {
            return new IdProviderLogin<GooglePlayCredentials>("login/googleplay", game, gameVersion, platform, credentials, onFinish, onFail);
        }

        protected override void AuthenticateWithProvider()
        {
            // Each handler clears both registrations before reporting, so only the first outcome
            // counts. The error text is discarded and only pass or fail reaches
            // AuthenticationFinished.
            GameService.Manager.playerAuthenticated = () =>
            {
                GameService.Manager.playerAuthenticated = null;
                GameService.Manager.playerFailedToAuthenticate = null;
                AuthenticationFinished(true);
            };

            GameService.Manager.playerFailedToAuthenticate = (string errorMessage) =>
            {
                GameService.Manager.playerAuthenticated = null;
                GameService.Manager.playerFailedToAuthenticate = null;
                AuthenticationFinished(false);
            };
            
            // Handlers are registered before this call, so a callback fired during it is not
            // missed.
            GameService.Binding.AuthenticateLocalPlayer();
        }
        protected override void SetTurboNetFriendManager(TurboNet turboNet, string friendsFile)
        {
            DummyFriendManager friendManager = new DummyFriendManager(turboNet.user);
            turboNet.SetGooglePlayFriendManager(friendManager, false);
        }

        protected override CredentialsVerification VerifyCredentials()
        {
            // Values are read at call time, so a retry started from the base class's Poll sees the
            // provider's latest state.
            return new CredentialsVerification(GameService.Binding.isPlayerAuthenticated, GameService.Binding.playerIdentifier, GameService.Binding.playerAlias);
        }
    }
}
