namespace Drasania.Net {

/// <summary>
/// After a failed TurboNet request, decides between retry and logging in again, dropping
/// credentials that can no longer authenticate.
/// </summary>
public class FailureSolver
{
	public FailureSolver()
	{
	}
	
	public FailureAction HandleFacebookFailure(ResponseStatus status)
	{
		// Only Facebook credentials are dropped; the status is not passed on, so
		// HandleFailure(status) does not clear all credentials too.
		if(status == ResponseStatus.INVALID_ACCESS_TOKEN) {
			LogOut<FacebookCredentials>();
			return HandleFailure();
		}
		return HandleFailure(status);
	}
	
	public FailureAction HandleTwitterFailure(ResponseStatus status)
	{
		if(status == ResponseStatus.INVALID_ACCESS_TOKEN) {
			LogOut<TwitterCredentials>();
			return HandleFailure();
		}
		return HandleFailure(status);
	}
	
	/**
	 * Twitter SDK failures:
	 * https://dev.twitter.com/rest/public/http-status-codes
	 */
	public FailureAction HandleTwitterFailure(string error, int? errorCode)
	{
		// Only the listed codes drop Twitter credentials; other or null codes still go through the
		// session checks in HandleFailure().
		bool clearCredentials = false;
		if(errorCode != null) {
			switch(errorCode.Value) {
			case 32: // Could not authenticate you.
			case 64: // Your account is suspended and is not permitted to access this feature.
			case 89: // Invalid or expired token.
			case 135: // Could not authenticate you.
			case 215: // Bad Authentication data.
			case 231: // User must verify login
				// The token is no longer valid.
				clearCredentials = true;
				break;
			}
		}
		
		if(clearCredentials) {
			LogOut<TwitterCredentials>();
		}
		return HandleFailure();
	}
	
	/**
	 * When this method returns FailureAction.Retry, something needs to be solved for the user to log in.
	 * In other cases it returns FailureAction.LoginAgain to log out the current user.
	 * 
	 * For example, when Facebook credentials are invalid, the user must process the login popup from Facebook to login again.
	 * In this example when HandleFailure(status) returns FailureAction.Retry, the user should be presented with
	 * a login button to process Facebook login.
	 */
	public FailureAction HandleFailure(ResponseStatus status)
	{
		bool clearCredentials = false;
		// Both groups clear credentials; the comments split them by whether an SDK login can
		// recover.
		switch(status) {
		case ResponseStatus.INVALID_ACCESS_TOKEN:
			// Credentials need processing by their SDK to login user to TurboNet again.
			clearCredentials = true;
			break;
		case ResponseStatus.INVALID_CREDENTIALS:
		case ResponseStatus.DEVICE_NOT_VERIFIED:
		case ResponseStatus.DEVICE_BANNED:
		case ResponseStatus.OLD_VERSION:
		case ResponseStatus.WRONG_PARAMETERS:
			// No amount of credentials processing can find a remedy,
			// all we can do is clear the credentials and start over.
			clearCredentials = true;
			break;
		default:
			break;
		}
		
		if(clearCredentials) {
			// Returns LoginAgain without checking whether TurboNet still authenticates.
			LogOutAll();
			return FailureAction.LoginAgain;
		}
		return HandleFailure();
	}
	
	/**
	 * Base implementation that all overloads come here.
	 */
	public FailureAction HandleFailure()
	{
		// Make sure the underlying SDK user is logged in.
		// Perhaps network traffic happened at the same time as we tried to log out?
		User user = MonoSingleton<TurboNet>.instance.user;
		// Each credential type is dropped when its SDK session has lapsed, whatever caused the
		// request to fail.
		if(user != null) {
			var facebookCredentials = user.GetCredentials<FacebookCredentials>();
			if(facebookCredentials != null && !FacebookSDK.isSessionValid()) {
				// Credentials need processing by their SDK to login user to TurboNet again.
				LogOut<FacebookCredentials>();
			}
			
			var twitterCredentials = user.GetCredentials<TwitterCredentials>();
			if(twitterCredentials != null && !TwitterSDK.IsLoggedIn()) {
				// Credentials need processing by their SDK to login user to TurboNet again.
				LogOut<TwitterCredentials>();
			}
			
			var googleCredentials = user.GetCredentials<GooglePlayCredentials>();
			if(googleCredentials != null && !GameService.Binding.isPlayerAuthenticated) {
				// Credentials need processing by their SDK to login user to TurboNet again.
				LogOut<GooglePlayCredentials>();
			}
		}
		
		// Still authenticated by TurboNet server?
		if(MonoSingleton<TurboNet>.instance.IsAuthenticated()) {
			// Retry only while TurboNet still holds an authenticated user after the drops above.
			return FailureAction.Retry;
		}
		
		// The current user is logged out, but we also need to clear credentials
		// to let users re-login with the other credentials.
		LogOutAll();
		return FailureAction.LoginAgain;
	}
	
	public void OnInvalidAccessToken(FacebookCredentials credentials)
	{
		LogOut<FacebookCredentials>();
	}
	
	public void OnInvalidAccessToken(TwitterCredentials credentials)
	{
		LogOut<TwitterCredentials>();
	}
	
	void LogOut<T>() where T : class, Credentials
	{
		MonoSingleton<TurboNet>.instance.LogOut<T>();
	}
	
	void LogOutAll()
	{
		MonoSingleton<TurboNet>.instance.LogOut<FacebookCredentials>();
		MonoSingleton<TurboNet>.instance.LogOut<TwitterCredentials>();
	}
}

}
