/*
 * Collect panel; Setup puts the row index on the collect button.
 */
using UnityEngine;

public class PvPChallengesItemCollect : PvPChallengesItemPlayer
{
	public MenuButton collectButton;
	
	public override void Setup(Drasania.Net.Challenge challenge, int challengeIndex)
	{
		collectButton.SetArgument(0, challengeIndex.ToString());
	}
}
