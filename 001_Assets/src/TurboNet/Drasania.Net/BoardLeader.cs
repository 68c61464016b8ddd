/*
 * Immutable value naming the leader of a board, built either from explicit fields or from a
 * BestScoreGlobal. ToString shows a real name only when the leader is a Facebook friend according
 * to the TurboNet singleton's friend manager.
 */
using System;

namespace Drasania.Net
{
	public struct BoardLeader : IEquatable<BoardLeader>
	{
		public BoardLeader(
			String boardId,
			String userId,
			String facebookId,
			String twitterId,
			String twitterHandle,
			String username,
			String realname)
		{
			this.boardId = boardId;
			this.userId = userId;
			this.facebookId = facebookId;
			this.twitterId = twitterId;
			this.twitterHandle = twitterHandle;
			this.username = username;
			this.realname = realname;
		}

		public BoardLeader(BestScoreGlobal score)
		{
			boardId = score.board;
			userId = score.userId;
			facebookId = score.facebookId;
			twitterId = score.twitterId;
			twitterHandle = score.twitterHandle;
			username = score.username;
			// "??" binds looser than "+", so a non-null name is used as is. Otherwise the text is
			// String.Empty + firstName + " " + lastName; for example, a null name, firstName "Ann"
			// and a null lastName give "Ann ".
			realname = score.name ?? String.Empty + score.firstName + " " + score.lastName;
		}

		public String boardId { get; private set; }

		public String userId { get; private set; }

		public String facebookId { get; private set; }

		public String twitterId { get; private set; }

		public String twitterHandle { get; private set; }

		public String username { get; private set; }

		public String realname { get; private set; }

		public override string ToString ()
		{
			// Counts as a friend only with a Facebook id, an existing friend manager and a
			// positive IsFriend check.
			var isFriend = facebookId != null
				&& MonoSingleton<TurboNet>.instance.facebookFriendManager != null
				&& MonoSingleton<TurboNet>.instance.facebookFriendManager.IsFriend(facebookId);

			if(isFriend)
			{
				// For a friend, a null realname falls back to username, which itself may be null.
				return realname ?? username;
			}
			
			// Non-friends always get a non-null string, the username or an empty one.
			return username ?? String.Empty;
		}

		public bool Equals (BoardLeader other)
		{
			// Compares all seven string properties by value, so two leaders are equal only when
			// every field matches.
			return boardId == other.boardId
				&& userId == other.userId
				&& facebookId == other.facebookId
				&& userId == other.userId
				&& twitterId == other.twitterId
				&& twitterHandle == other.twitterHandle
				&& username == other.username
				&& realname == other.realname;
		}
	}
}
