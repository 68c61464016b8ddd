/*
 * Active-challenge panel. Setup shows the win/loss record and the opponent's username and name.
 * The follow manager may replace the name with a real name when the opponent is a friend. The row
 * index goes on the play button.
 */
using UnityEngine;

public class PvPChallengesItemPlay : PvPChallengesItemPlayer
{
	public MenuButton playButton;

	public UILabel record;
	public UILabel userName;
	public UILabel fullName;

	public override void Setup(Drasania.Net.Challenge challenge, int challengeIndex)
	{
		SetRecord(challenge.wins, challenge.losses);

		userName.text = challenge.opponent.username;
		string name = challenge.opponent.name;
		TurboNet.instance.followManager.SetRealNameIfFriend(challenge.opponent.facebookId, challenge.opponent.twitterId, challenge.opponent.twitterHandle, ref name);
		fullName.text = name;

		playButton.SetArgument(0, challengeIndex.ToString());
	}

	/// <summary>
	/// The record label is optional. &lt;wins&gt; and &lt;losses&gt; in the localized text become
	/// format slots 0 and 1, filled with the two counts.
	/// </summary>
	private void SetRecord(long wins, long losses)
	{
		if (record)
		{
			string text = Language.Get("ACTIVECHALLENGES_RECORD");
			text = text.Replace("<wins>", "{0}");
			text = text.Replace("<losses>", "{1}");
			record.text = string.Format(text, wins, losses);
		}
	}
}
