using System;

namespace Drasania.Net
{
	/// <summary>
	/// A login to TurboNet with an identity provider's credentials: the subclass sends it from its constructor,
	/// Poll() delivers the answer, which makes the user or reports the failure.
	/// </summary>
	public abstract class AbstractLogin<TCredentials, TUser> :
		Pollable
		where TCredentials : Credentials
		where TUser : User
	{
		public delegate void LoginFinishedDelegate (TUser user);
		public delegate void LoginFailedDelegate (ResponseStatus status, String errorMessage);

		protected readonly TNRequestHandler requestHandler;
		protected readonly LoginFinishedDelegate onFinish;
		protected readonly LoginFailedDelegate onFail;

		protected AbstractLogin (String game, String gameVersion, String platform, TCredentials credentials, LoginFinishedDelegate onFinish, LoginFailedDelegate onFail)
		{
			requestHandler = new TNRequestHandler (game, gameVersion, platform, "0.6", null, null);
			this.onFinish = onFinish;
			this.onFail = onFail;
		}

		/// <summary>Reports a failed answer; a successful one goes to makeUser, whose exceptions mean INVALID_RESPONSE.</summary>
		protected void HandleResponse (System.Collections.Generic.IDictionary<String, object> responseData, Boolean success, ResponseStatus status, Func<TUser> makeUser)
		{
			if (!success) {
				String errorMessage = responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!");
				UnityEngine.Debug.LogWarning ("Could not log in with " + typeof(TCredentials).Name + " due to: " + status + " " + errorMessage);
				onFail (status, errorMessage);
				return;
			}
			TUser user;
			try {
				user = makeUser ();
			} catch (Exception e) {
				UnityEngine.Debug.LogException (e);
				onFail (ResponseStatus.INVALID_RESPONSE, e.Message);
				return;
			}
			onFinish (user);
		}

		public void Poll ()
		{
			requestHandler.Poll ();
		}
	}
}
