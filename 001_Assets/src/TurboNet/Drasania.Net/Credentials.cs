namespace Drasania.Net
{
	/// <summary>
	/// A proof of who the player is at one identity provider (Facebook, Twitter, Game Center, Google Play).
	/// A User holds at most one set of credentials of each kind.
	/// </summary>
	public interface Credentials
	{
	}
}
