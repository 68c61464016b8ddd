/*
 * Restores a saved Twitter session. Login copies the SDK's current tokens into the user's Twitter
 * credentials, installs a cached or new friend manager and asks Twitter to verify the account. A
 * verified account with an unchanged id is logged in on TurboNet again, while a changed Twitter id
 * or TurboNet userId logs the Twitter credentials out. Failures either end the process or schedule
 * a retry, which Poll starts once the delay has passed. Poll also drives the pending request and
 * TurboNet login, and IsDone reports true once no more work will follow.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Drasania.Net;

namespace Drasania.Net {
    public class TwitterAutoLogin : Pollable {
        /// <summary>
        /// Delay before an ordinary retry; error code 88 uses RetryRateLimitExceededSeconds
        /// instead.
        /// </summary>
        private const float RetrySeconds = 5f;
        private const float RetryRateLimitExceededSeconds = 300f;

        /// <summary>
        /// Set on every terminal path, success or give-up; scheduled retries leave it false.
        /// </summary>
        private bool done;
        private bool retryLogin;
        private float retryDelaySeconds = RetrySeconds;
        private System.DateTime lastRetryTime;
        private TwitterCredentials credentials;
        private TwitterRequestHandler requestHandler;
        private TwitterLogin twitterLogin;

        public TwitterAutoLogin() {}

        public void Login(User user, string friendsFile) {
            this.credentials = user.GetCredentials<TwitterCredentials>();
            // Without an SDK session the stored credentials cannot be used, so they are logged out
            // of TurboNet and the process ends at once.
            if(TwitterSDK.IsLoggedIn()) {
                // Update tokens in case the SDK fetched new ones before this
                credentials.accessToken = TwitterSDK.oauthToken;
                credentials.accessTokenSecret = TwitterSDK.oauthTokenSecret;
                // The static token must be set before VerifyCredentials sends its request.
                TwitterRequestHandler.accessToken = credentials.accessToken;

                // Load friend manager and set it
                var friendManager = TwitterFriendManager.Load(friendsFile, user);
                // Load returns null when the file is missing or cannot be parsed, so a new empty
                // manager is used instead.
                if(friendManager == null) {
                    friendManager = new TwitterFriendManager(user);
                }
                friendManager.LogFriends();
                TurboNet.instance.SetTwitterFriendManager(friendManager, false);

                // Because the credentials might have changed since the last time paw, check that they are valid
                VerifyCredentials();
            } else {
                Debug.LogWarning("TurboNet user has Twitter credentials but the user is not logged in to Twitter.");
                TurboNet.instance.LogOut<TwitterCredentials>();
                done = true;
            }
        }

        /// <summary>
        /// The handler stays in requestHandler while the request is pending so Poll can drive it.
        /// </summary>
        private void VerifyCredentials() {
            requestHandler = new TwitterRequestHandler();
            requestHandler.SendRequest(HTTPRequestHandler.Method.GET, "account/verify_credentials.json?include_entities=false&skip_status=true", null, VerifyCredentialsFinished);
        }

        private void VerifyCredentialsFinished(bool success, IDictionary<string, object> dictionary, IList<object> list, string error, int? errorCode) {
            // Cleared first so Poll stops driving a request that has already finished.
            requestHandler = null;

            if(success) {
                // Any exception while reading the response is caught below and turns this into a
                // failure.
                try {
                    var twitterId = dictionary.GetRequiredValue<string>("id_str");
                    var twitterHandle = dictionary.GetRequiredValue<string>("screen_name");
                    // followers_count defaults to 0 when absent and is narrowed to int.
                    int numFollowers = (int)dictionary.GetValue<long>("followers_count", 0);

                    // If it's not the same twitter id, we can't add it to the TurboNet user anymore!
                    if(credentials.twitterId != twitterId) {
                        Debug.LogWarning("User changed login from twitterId=" + credentials.twitterId + " to twitterId=" + twitterId + " and will now be logged out.");
                        TurboNet.instance.LogOut<TwitterCredentials>();
                        done = true;
                        return;
                    }

                    if(credentials.twitterHandle != twitterHandle) {
                        Debug.Log("User changed Twitter handle from " + credentials.twitterHandle + " to " + twitterHandle + ".");
                    }

                    // Check power user status
                    if(PowerUserNotification.IsPowerUser(numFollowers)) {
                        var powerUserNotification = new PowerUserNotification(twitterId, twitterHandle, numFollowers);
                        // The notification is stored only when its didSendEmail is false.
                        if(!powerUserNotification.didSendEmail) {
                            TurboNet.instance.powerUserNotification = powerUserNotification;
                        }
                    }

                    // Cache number of followers
                    GamePrefs.numTwitterFollowers = numFollowers;

                    // Always log in on TurboNet again, which also updates a changed handle
                    LoginTwitterOnTurboNet();
                } catch(System.Exception e) {
                    Debug.LogWarning("Invalid Twitter response: " + e.ToString());
                    success = false;
                }
            }

            if(!success) {
                // Code 88 retries after 300 seconds; other errors go to HandleTwitterFailure, then
                // retry in 5 seconds if Twitter login survives, else give up.
                if(errorCode != null && errorCode == 88) {
                    // Rate limit exceeded, retry later
                    Debug.LogWarning("Rate limit exceeded in Twitter auto login.\n" + error);
                    ScheduleRetry(RetryRateLimitExceededSeconds, error);
                } else {
                    // Invalid credentials, connection error or unknown error
                    TurboNet.instance.HandleTwitterFailure(error, errorCode);
                    if(TurboNet.instance.IsLoggedIn<TwitterCredentials>()) {
                        // Expired but not invalid credentials or connection error, retry
                        ScheduleRetry(RetrySeconds, error);
                    } else {
                        Debug.LogWarning("Twitter auto login failed: " + error);
                        done = true;
                    }
                }
            }
        }

        private void LoginTwitterOnTurboNet() {
            // Kept in twitterLogin so Poll can drive it until one of the two callbacks clears it.
            twitterLogin = new TwitterLogin(TurboNet.instance.game, TurboNet.instance.gameVersion, TurboNet.instance.platform, credentials, TurboNetTwitterLoginSuccessful, TurboNetTwitterLoginFailed);
        }

        private void TurboNetTwitterLoginSuccessful(User user) {
            var turboNet = TurboNet.instance;
            twitterLogin = null;
            // With no connected TurboNet user, oldUserId is null and differs from any non-null
            // userId, which leads to logout.
            string oldUserId = (turboNet.user == null) ? null : turboNet.user.userId;
            if(oldUserId != user.userId) {
                // Updating a TurboNet user credentials should always get the same userId as before, but for some reason it didn't!
                Debug.LogWarning("User changed login from userId=" + oldUserId + " to userId=" + user.userId + " and will now be logged out.");
                turboNet.LogOut<TwitterCredentials>();
                done = true;
                return;
            }

            // Set the Twitter user data and save to PlayerPrefs with the updated handle
            turboNet.ConnectUser(user);
            AutoLoginFinished();
        }

        private void TurboNetTwitterLoginFailed(ResponseStatus status, string errorMessage) {
            var turboNet = TurboNet.instance;
            twitterLogin = null;

            // HandleTwitterFailure may log the user out, so the logged-in check has to come after
            // it.
            turboNet.HandleTwitterFailure(status);
            if(turboNet.IsLoggedIn<TwitterCredentials>()) {
                // Retry if the TurboNet user is still logged in
                ScheduleRetry(RetrySeconds, errorMessage);
            } else {
                // Give up if the error logged out the user
                Debug.LogWarning("Twitter auto login failed: " + errorMessage);
                done = true;
            }
        }

        private void AutoLoginFinished() {
            Debug.Log("Twitter auto login finished.");
            done = true;
        }

        /// <summary>
        /// Records the delay and start time that Poll compares against.
        /// </summary>
        private void ScheduleRetry(float seconds, string message = "") {
            Debug.Log("Twitter auto login failed and will be retried in " + seconds + " seconds.\n" + message);
            retryLogin = true;
            retryDelaySeconds = seconds;
            lastRetryTime = System.DateTime.UtcNow;
        }

        public bool IsDone() {
            return done;
        }

        public void Poll() {
            // Once TimeUtil no longer treats lastRetryTime as up to date for retryDelaySeconds,
            // the flag clears and verification restarts from the beginning.
            if(retryLogin && !TimeUtil.IsUpToDate(System.DateTime.UtcNow, lastRetryTime, retryDelaySeconds)) {
                retryLogin = false;
                VerifyCredentials();
            }
            if(requestHandler != null) {
                requestHandler.Poll();
            }
            if(twitterLogin != null) {
                twitterLogin.Poll();
            }
        }
    }
}
