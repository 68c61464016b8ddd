using Drasania.Net;

/// <summary>
/// What others see of a player: ids, name, nation, region and jam division.
/// </summary>
public class Profile {
	public string userId;
	public string name;
	public string facebookId;
	public string twitterId;
	public string twitterHandle;
	public Nation nation;
	public Region region;
	public int division;

	public Profile() {
	}

	public Profile(Profile other) {
		userId = other.userId;
		name = other.name;
		facebookId = other.facebookId;
		twitterId = other.twitterId;
		twitterHandle = other.twitterHandle;
		nation = other.nation;
		region = other.region;
		division = other.division;
	}

	/// <summary>A picture can be fetched for players known by Facebook or Twitter.</summary>
	public bool hasPicture {
		get { return !string.IsNullOrEmpty(facebookId) || !string.IsNullOrEmpty(twitterId); }
	}
}
