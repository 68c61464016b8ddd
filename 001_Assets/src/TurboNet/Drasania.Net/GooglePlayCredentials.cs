/*
 * Google Play credentials: hands the player id and alias to IdProviderCredentials and names the
 * provider "Google Play".
 */
namespace Drasania.Net
{
	public class GooglePlayCredentials : IdProviderCredentials
	{
		public GooglePlayCredentials(string playerId, string alias) : base(playerId, alias)
		{
		}

		public override string providerName
		{
			get { return "Google Play"; }
		}
	}
}
