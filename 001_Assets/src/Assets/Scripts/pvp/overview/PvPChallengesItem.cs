/*
 * One row of the challenge list. Setup hides all sub-panels, then activates and fills the single
 * panel that matches the challenge status. It then asks the shared downloader for the opponent's
 * picture for that panel. The rows are reused for other challenges, so the download callbacks
 * check that the row still belongs to the same opponent before setting the picture.
 */
using Drasania.Net;
using UnityEngine;

public class PvPChallengesItem : MonoBehaviour
{
	/// <summary>
	/// Written at the start of every Setup. A late download callback compares it with the opponent
	/// it was started for and does nothing if the row now shows someone else.
	/// </summary>
	public string userId { get; private set; }
	
	public PvPChallengesItemPlay play;
	public PvPChallengesItemCollect collect;
	public PvPChallengesItemWaiting waiting;
	public PvPChallengesItemInvite invite;
	public PvPChallengesItemInviteCategory inviteCategory;
	
	public void Setup(Challenge challenge, int challengeIndex, ProfilePictureDownloader profilePictureDownloader)
	{
		userId = challenge.opponent.userId;
		
		// Because the row may be reused, every panel is hidden first so that only one stays
		// active. inviteCategory is hidden here and never shown by this method.
		HideAll();
		
		UISprite profileSprite = null;
		
		switch (challenge.status)
		{
			case Challenge.Status.WaitingForOpponent:
				// The panel is activated before levelBadge is used, because the badge is created
				// in the panel's Awake.
				waiting.gameObject.SetActive(true);
				waiting.Setup(challenge, challengeIndex);
				waiting.levelBadge.Set(challenge.opponent.level, challenge.opponent.levelProgress, GameObjectLayers.Menu);
				profileSprite = waiting.profilePicture;
				break;

			case Challenge.Status.Active:
				// An active challenge with a reward id shows the collect panel, and without one it
				// shows the play panel.
				if (challenge.rewardId != null)
				{
					collect.gameObject.SetActive(true);
					collect.Setup(challenge, challengeIndex);
					collect.levelBadge.Set(challenge.opponent.level, challenge.opponent.levelProgress, GameObjectLayers.Menu);
					profileSprite = collect.profilePicture;
				}
				else
				{
					play.gameObject.SetActive(true);
					play.Setup(challenge, challengeIndex);
					play.levelBadge.Set(challenge.opponent.level, challenge.opponent.levelProgress, GameObjectLayers.Menu);
					profileSprite = play.profilePicture;
				}
				break;

			case Challenge.Status.Invited:
				invite.gameObject.SetActive(true);
				invite.Setup(challenge, challengeIndex);
				invite.levelBadge.Set(challenge.opponent.level, challenge.opponent.levelProgress, GameObjectLayers.Menu);
				profileSprite = invite.profilePicture;
				break;

			default:
				// For an unknown status no panel is shown and profileSprite stays null, so no
				// download starts.
				Debug.LogError("Unknown challenge status: " + challenge.status);
				break;
		}
		
		if (profileSprite != null)
		{
			profilePictureDownloader.Download(challenge.opponent.facebookId, challenge.opponent.twitterId, (Texture2D texture)=>
		    {
				if (userId == challenge.opponent.userId)
				    ProfilePictureDownloader.SetPicture(texture, profileSprite);
			}, (string error)=>
			{
				// On failure, SetPicture is called with a null texture for the same sprite.
				if (userId == challenge.opponent.userId)
					ProfilePictureDownloader.SetPicture(null, profileSprite);
			});
		}
	}
	
	private void HideAll()
	{
		play.gameObject.SetActive(false);
		collect.gameObject.SetActive(false);
		waiting.gameObject.SetActive(false);
		invite.gameObject.SetActive(false);
		inviteCategory.gameObject.SetActive(false);
	}
}
