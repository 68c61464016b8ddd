/*
 * Game Center credentials: hands the player id and alias to IdProviderCredentials and names the
 * provider "Game Center".
 */
namespace Drasania.Net
{
	public class GameCenterCredentials : IdProviderCredentials
	{
		public GameCenterCredentials(string playerId, string alias) : base(playerId, alias)
		{
		}

		public override string providerName
		{
			get { return "Game Center"; }
		}
	}
}
