/*
 * Waiting panel. Setup fills the record, username and friend-aware name, and puts the row index on
 * the poke button. It sets canPoke to false, which hides the poke button and shows the waiting
 * node.
 */
using UnityEngine;

public class PvPChallengesItemWaiting : PvPChallengesItemPlayer
{
	public GameObject waitingNode;

	public UILabel record;
	public UILabel userName;
	public UILabel fullName;

	public MenuButton pokeButton;
	
	public override void Setup(Drasania.Net.Challenge challenge, int challengeIndex)
	{
		SetRecord(challenge.wins, challenge.losses);

		this.userName.text = challenge.opponent.username;
		string name = challenge.opponent.name;
		TurboNet.instance.followManager.SetRealNameIfFriend(challenge.opponent.facebookId, challenge.opponent.twitterId, challenge.opponent.twitterHandle, ref name);
		this.fullName.text = name;
		this.canPoke = false;

		this.pokeButton.SetArgument(0, challengeIndex.ToString());
	}
	
	/// <summary>
	/// Same placeholder handling as the play panel; the record label may be absent.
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

	/// <summary>
	/// Write-only: true shows the poke button and hides waitingNode, and false does the reverse.
	/// </summary>
	public bool canPoke
	{
		set
		{
			this.pokeButton.gameObject.SetActive(value);
			this.waitingNode.SetActive(!value);
		}
	}
}
