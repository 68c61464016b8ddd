/*
 * Invite panel: Setup shows the opponent's username and puts the row index on both the play and
 * delete buttons.
 */
using UnityEngine;
using Drasania.Net;

public class PvPChallengesItemInvite : PvPChallengesItemPlayer
{
	public MenuButton playButton;
	public MenuButton deleteButton;
	public UILabel userName;
	
	public override void Setup(Challenge challenge, int challengeIndex)
	{
		userName.text = challenge.opponent.username;
		
		playButton.SetArgument(0, challengeIndex.ToString());
		deleteButton.SetArgument(0, challengeIndex.ToString());
	}
}
