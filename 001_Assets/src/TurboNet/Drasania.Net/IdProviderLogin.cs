/*
 * Sends a provider login request as soon as it is constructed. The credentials' player id and
 * alias go to the given servlet, and the response becomes a User or a failure. A successful
 * response must contain userId, password and name, and a missing one is reported through onFail as
 * INVALID_RESPONSE. username may be absent. One of onFinish or onFail is called for each response.
 */
using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	public class IdProviderLogin<Credentials> : AbstractLogin<IdProviderCredentials, User> where Credentials : IdProviderCredentials
	{
        public string providerName
        {
            get;
            private set;
        }

        /// <summary>
        /// Filled in the constructor just before the request is sent.
        /// </summary>
        protected readonly IDictionary<string, object> parameters = new Dictionary<string, object>();

        public IdProviderLogin(string loginServlet, string game, string gameVersion, string platform, Credentials credentials,
			LoginFinishedDelegate onFinish, LoginFailedDelegate onFail) : 
                base(game, gameVersion, platform, credentials, onFinish, onFail)
        {
            providerName = credentials.providerName;

            parameters["playerId"] = credentials.playerId;
            parameters["name"] = credentials.alias;

            // The callback captures credentials and both delegates, so the response handler needs
            // no instance state beyond providerName.
            requestHandler.SendRequest(loginServlet, parameters, ((responseData, success, status) =>
            {
                HandleTNResponse(responseData, success, status, credentials, onFinish, onFail);
            }));
		}

        private void HandleTNResponse(IDictionary<string, object> responseData, bool success, ResponseStatus status, Credentials credentials, LoginFinishedDelegate onFinish, LoginFailedDelegate onFail)
        {
            if (success)
            {
                User user;
                try
                {
                    string userId = responseData.GetRequiredValue<string>("userId");
                    string password = responseData.GetRequiredValue<string>("password");
                    string name = responseData.GetRequiredValue<string>("name");
                    string username = responseData.GetValue<string>("username", null);

                    UnityEngine.Debug.Log("Logged in " + username + " with " + providerName + " PlayerId = " + credentials.playerId);

                    // The User keeps the same credentials object together with the server-issued
                    // password.
                    user = new User(userId, password, username, name, credentials);
                    
                }
                catch (Exception e)
                {
                    UnityEngine.Debug.LogException(e);
                    onFail(ResponseStatus.INVALID_RESPONSE, e.Message);
                    return;
                }
                // onFinish is called outside the try, so an exception from the caller's handler is
                // not reported as INVALID_RESPONSE.
                onFinish(user);
            }
            else
            {
                // When the server gives no message, a fixed placeholder is reported instead.
                string errorMessage = responseData.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!");
                UnityEngine.Debug.LogWarning("Could not log in with " + providerName + " PlayerId = " + credentials.playerId + "\ndue to: " + status + " " + errorMessage);
                onFail(status, errorMessage);
            }
            
        }
	}
}
