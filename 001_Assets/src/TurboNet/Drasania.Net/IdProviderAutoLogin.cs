/*
 * Restores a stored identity-provider login. Login reads the user's stored credentials and asks
 * the subclass to authenticate with the provider. AuthenticationFinished then either logs those
 * credentials out of TurboNet or compares the provider's current player with the stored one. On a
 * match, the friend manager is installed and a provider login request is created, and its success
 * connects the returned user only if its userId equals the current one. Failures consult
 * TurboNet.HandleFailure, which can lead to a retry that Poll runs after RetrySeconds or to the
 * end of the run. done, read through IsDone, is the only completion signal.
 */
using System;
using UnityEngine;

namespace Drasania.Net
{
    /// <summary>
    /// Snapshot of the provider's state; success false means the player is not authenticated there.
    /// </summary>
    public class CredentialsVerification
    {
        public bool success;
        public string playerId;
        public string playerAlias;

        public CredentialsVerification(bool success, string playerId, string playerAlias)
        {
            this.success = success;
            this.playerId = playerId;
            this.playerAlias = playerAlias;
        }
    }
    public abstract class IdProviderAutoLogin<Credentials, ProviderLogin> : Pollable
    where Credentials : IdProviderCredentials
    where ProviderLogin : IdProviderLogin<Credentials>
    {
        protected abstract string autoLoginName
        {
            get;
        }

        /// <summary>
        /// Delay before Poll repeats credential verification after a retryable failure.
        /// </summary>
        private const float RetrySeconds = 5f;

        private bool done;
        private bool retryLogin;
        private DateTime lastRetryTime;
        private Credentials credentials;
        /// <summary>
        /// Non-null only while a TurboNet login request is pending, and Poll drives it in that
        /// time.
        /// </summary>
        private IdProviderLogin<Credentials> login;
        private string friendsFile;

        protected abstract IdProviderLogin<Credentials> CreateLogin(string game, string gameVersion, string platform, Credentials credentials, AbstractLogin<IdProviderCredentials, User>.LoginFinishedDelegate onFinish, AbstractLogin<IdProviderCredentials, User>.LoginFailedDelegate onFail);
        protected abstract CredentialsVerification VerifyCredentials();
        protected abstract void SetTurboNetFriendManager(TurboNet turboNet, string friendsFile);
        protected abstract void AuthenticateWithProvider();

        protected IdProviderAutoLogin() { }

        public void Login(User user, string friendsFile)
        {
            this.friendsFile = friendsFile;
            credentials = user.GetCredentials<Credentials>();

            AuthenticateWithProvider();
        }

        protected void AuthenticationFinished(bool loggedIn)
        {
            // If the provider is not logged in, the stored provider credentials are dropped from
            // TurboNet and the run ends.
            if (loggedIn) VerifyCredentialsFinished(VerifyCredentials());
            else
            {
                Debug.LogWarning("TurboNet user has " + autoLoginName + " credentials but the user is not logged in to " + autoLoginName);
                TurboNet.instance.LogOut<Credentials>();
                done = true;
            }
        }

        private void VerifyCredentialsFinished(CredentialsVerification verification)
        {
            bool success = verification.success;
            string playerId = verification.playerId;
            string playerAlias = verification.playerAlias;
            if (success)
            {
                try
                {
                    // A different provider player means another account is signed in, so the
                    // stored login is dropped instead of signing in as the previous player.
                    if (credentials.playerId != playerId)
                    {
                        Debug.LogWarning("User changed login from " + autoLoginName + " playerId=" + credentials.playerId + " to playerId=" + playerId + " and will now be logged out.");
                        TurboNet.instance.LogOut<Credentials>();
                        done = true;
                        return;
                    }
                    // The friend manager is installed before the login request is created.
                    SetTurboNetFriendManager(TurboNet.instance, friendsFile);

                    // An alias change is only logged. The stored credentials, old alias included,
                    // are still what CreateLogin sends as "name".
                    if (credentials.alias != playerAlias)
                    {
                        Debug.Log("User changed " + autoLoginName + " alias from " + credentials.alias + " to " + playerAlias + ".");
                    }

                    LoginOnTurboNet();
                }
                catch (Exception e)
                {
                    Debug.LogWarning("Invalid " + autoLoginName + " response: " + e);
                    success = false;
                }
            }
            if (!success)
            {
                // Only Retry and LoginAgain act. Any other FailureAction leaves done false with no
                // retry scheduled.
                switch (TurboNet.instance.HandleFailure())
                {
                    case FailureAction.Retry:
                        ScheduleRetry(string.Empty);
                        break;
                    case FailureAction.LoginAgain:
                        done = true;
                        break;
                }
            }
        }

        private void LoginOnTurboNet()
        {
            // Creating the login sends the request at once, and its callbacks arrive through
            // login.Poll.
            login = CreateLogin(TurboNet.instance.game, TurboNet.instance.gameVersion, TurboNet.instance.platform, credentials, TurboNetLoginSuccessful, TurboNetLoginFailed);
        }

        private void TurboNetLoginSuccessful(User user)
        {
            TurboNet turboNet = TurboNet.instance;
            login = null;
            // With no connected user, currentUserId is null and never equals user.userId, so the
            // run logs out.
            string currentUserId = turboNet.user == null ? null : turboNet.user.userId;
            if (currentUserId != user.userId)
            {
                Debug.LogWarning("User changed login from userId=" + currentUserId + " to userId=" + user.userId + " and will now be logged out.");
                turboNet.LogOut<Credentials>();
                done = true;
                return;
            }
            turboNet.ConnectUser(user);

            AutoLoginFinished();
        }

        private void TurboNetLoginFailed(ResponseStatus status, string errorMessage)
        {
            login = null;
            // Any non-retry action ends the run with a warning.
            FailureAction action = TurboNet.instance.HandleFailure();
            if (action == FailureAction.Retry)
            {
                ScheduleRetry(errorMessage);
                return;
            }

            Debug.LogWarning(autoLoginName + " auto login failed: " + errorMessage);
            done = true;
        }

        private void AutoLoginFinished()
        {
            Debug.Log(autoLoginName + " auto login finished.");
            done = true;
        }

        private void ScheduleRetry(string message = "")
        {
            // Nothing is scheduled once TurboNet no longer holds these credentials, and in that
            // case done also stays false.
            if (TurboNet.instance.IsLoggedIn<Credentials>())
            {
                Debug.Log(autoLoginName + " auto login failed and will be retried in " + RetrySeconds + " seconds.\n" + message);
                retryLogin = true;
                lastRetryTime = DateTime.UtcNow;
            }
        }

        public bool IsDone()
        {
            return done;
        }

        public void Poll()
        {
            // A retry repeats verification and the TurboNet login, not the provider
            // authentication. The flag is cleared first so each failure causes one retry.
            if (retryLogin && !TimeUtil.IsUpToDate(DateTime.UtcNow, lastRetryTime, RetrySeconds))
            {
                retryLogin = false;
                VerifyCredentialsFinished(VerifyCredentials());
            }

            if (login != null) login.Poll();
        }
    }
}
