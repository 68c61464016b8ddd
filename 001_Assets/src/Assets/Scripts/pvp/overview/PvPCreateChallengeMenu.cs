/*
 * Menu whose friend and random handlers return immediately; CreateChallenge returns string.Empty.
 */
using Drasania.Net;

public class PvPCreateChallengeMenu : Menu
{
	private void OnClickFriend()
	{
		return;
	}
	
	private void OnClickRandom()
	{
		return;
	}

	private string CreateChallenge(string friendUserId)
	{
		return string.Empty;
	}
}
