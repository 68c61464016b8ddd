/*
 * Attaches Game Center credentials to a signed-in user through the servlet
 * "login/attach/gamecenter"; the base class sends the request on construction.
 */
namespace Drasania.Net
{
	public class AttachGameCenter : AttachIdProvider<GameCenterCredentials>
	{
		public AttachGameCenter(string game, string gameVersion, string platform, User user, GameCenterCredentials credentials, FinishedDelegate onFinish, FailedDelegate onFail)
			: base("login/attach/gamecenter", game, gameVersion, platform, user, credentials, onFinish, onFail)
		{
		}
	}
}
