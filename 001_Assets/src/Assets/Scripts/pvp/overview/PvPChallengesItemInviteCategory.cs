/*
 * Invite banner; the private count setter writes fixed English text into both labels.
 */
using UnityEngine;

public class PvPChallengesItemInviteCategory : MonoBehaviour
{
	[SerializeField]
	private UILabel inviteLabel;
	[SerializeField]
	private UILabel buttonLabel;
	
	private int numberOfInvites
	{
		set
		{
			inviteLabel.text = value + " players want to race you!";
			buttonLabel.text = value + " invites";
		}
	}
}
