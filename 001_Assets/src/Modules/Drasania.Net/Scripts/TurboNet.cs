using System.Collections.Generic;
using System.Linq;
using Drasania.Net;

public class TurboNet : MonoSingleton<TurboNet>
{
	/// <summary>What the game tells TurboNet about itself in every request.</summary>
	public string game = "madskillsmotocross2";
	public string gameVersion = Game.version;
	public string platform = "android";
	public string protocolVersion = "0.6";

	/// <summary>The logged-in user, null when nobody is.</summary>
	public User user { get; private set; }

	public FacebookFriendManager facebookFriendManager { get; private set; }
	public TwitterFriendManager twitterFriendManager { get; private set; }
	public DummyFriendManager gameCenterFriendManager { get; private set; }
	public DummyFriendManager googlePlayFriendManager { get; private set; }
	public FollowManager followManager { get; private set; }
	public LeaderboardManager leaderboardManager { get; private set; }

	public bool IsAuthenticated()
	{
		return user != null;
	}

	/// <summary>A client that sends requests as the given user (by default the logged-in one), knowing the player's friends; null without a user.</summary>
	public AuthenticatedClient InstantiateAuthenticatedClient(User user = null)
	{
		user = user ?? this.user;
		if (user == null)
		{
			return null;
		}
		return new AuthenticatedClient(game, gameVersion, platform, protocolVersion, user)
		{
			facebookFriendManager = facebookFriendManager,
			twitterFriendManager = twitterFriendManager,
			gameCenterFriendManager = gameCenterFriendManager,
			googlePlayFriendManager = googlePlayFriendManager,
			followManager = followManager
		};
	}

	/// <summary>
	/// Moves the local scores to the boards of the player's nation and region: the national and regional boards
	/// replace the old ones, the global and division boards stay. A score whose boards changed must be uploaded again.
	/// </summary>
	public static void UpdateLocalScoresWithNation(LocalScores localScores, Nation nation, Region region)
	{
		foreach (LocalScores.Score score in localScores)
		{
			var globalBoardId = new BoardId(score.boardIds[0]);
			var boardIds = new List<string>();
			var boardNames = new List<string>();
			for (int i = 0; i < score.boardIds.Count; i++)
			{
				var boardId = new BoardId(score.boardIds[i]);
				if (!boardId.IsNation() && !boardId.IsRegion())
				{
					boardIds.Add(score.boardIds[i]);
					boardNames.Add(score.boardNames[i]);
				}
			}
			if (nation != null)
			{
				boardIds.Add(globalBoardId.GetNationalId(nation));
				boardNames.Add(score.boardNames[0] + " " + nation.name);
				if (region != null)
				{
					boardIds.Add(globalBoardId.GetRegionalId(nation, region));
					boardNames.Add(score.boardNames[0] + " " + region.name);
				}
			}
			if (!boardIds.SequenceEqual(score.boardIds))
			{
				score.boardIds = boardIds;
				score.boardNames = boardNames;
				score.uploaded = false;
			}
		}
	}
}
