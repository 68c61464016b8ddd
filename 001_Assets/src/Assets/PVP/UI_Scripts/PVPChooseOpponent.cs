/*
 * Lets the player pick a PVP opponent from a scrollable friend list. A play click takes a user id
 * from its button, looks it up among followed users, builds a User and hands it to
 * onSelectedOpponent. Refresh reloads the list, and back returns through ChallengeController.
 */
using System;
using UnityEngine;

using Drasania.Net;

public class PVPChooseOpponent : Menu
{
	[SerializeField]
	private PVPChooseOpponentScroll friendList;

	/// <summary>
	/// While null, play clicks do nothing at all.
	/// </summary>
	public Action<User> onSelectedOpponent = null;

	// #### CONSTRUCTOR ####
	public PVPChooseOpponent()
	{
	}

	// ===== PRIVATE METHODS =============================================================================

	private void OnClickRandomOpponent(MenuButton.ClickEvent evnt)
	{
		Debug.Log("Random Opponent");
	}

	private void OnClickAddFriend(MenuButton.ClickEvent evnt)
	{
		Debug.Log("Add Friend");
	}

	private void OnClickRefresh(MenuButton.ClickEvent evnt)
	{
		friendList.Refresh();
	}

	private void OnClickPlayFriend(MenuButton.ClickEvent evnt)
	{
		if(onSelectedOpponent != null)
		{
			// The button's first argument carries the followed user's id.
			string userId = evnt.arguments[0];

			Drasania.Net.Followings.FollowedUser user = MonoSingleton<TurboNet>.instance.followings.GetUser(userId);

			// Unfollowed ids are logged and skipped, so the callback never sees them.
			if(user == null)
			{
				Debug.LogError("Not following user " + userId);
				return;
			}

			User drasaniaUser = new User(user.userId, user.facebookId, user.twitterId, user.twitterHandle, user.name, user.username, 1L, 0.0);

			onSelectedOpponent(drasaniaUser);
		}
	}

	// ===== PROTECTED METHODS ===========================================================================

	override protected void OnClickBack()
	{
		// Routed through DoBack so every back path shares one transition.
		DoBack();
	}

	override protected void DoBack()
	{
		MonoSingleton<ChallengeController>.instance.TransitionBack();
	}
}
