/*
 * Base credentials for identity providers: a player id and alias, sent as "playerId" and "name",
 * plus the provider's name.
 */
namespace Drasania.Net
{
	public abstract class IdProviderCredentials : Credentials
	{
		public string playerId { get; set; }
		public string alias { get; set; }

        public abstract string providerName
        {
            get;
        }

		public IdProviderCredentials(string playerId, string alias)
		{
            this.playerId = playerId;
            this.alias = alias;
		}
	}
}
