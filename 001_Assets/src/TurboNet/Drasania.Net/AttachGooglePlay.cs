/*
 * Attaches Google Play credentials to a signed-in user through the servlet
 * "login/attach/googleplay"; the base class sends the request on construction.
 */
namespace Drasania.Net
{
	public class AttachGooglePlay : AttachIdProvider<GooglePlayCredentials>
	{
		public AttachGooglePlay(string game, string gameVersion, string platform, User user, GooglePlayCredentials credentials, FinishedDelegate onFinish, FailedDelegate onFail)
			: base("login/attach/googleplay", game, gameVersion, platform, user, credentials, onFinish, onFail)
		{
		}
	}
}
