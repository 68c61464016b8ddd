using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>The player's ranks on a jam board and its sub-boards, kept in the user's jam cache directory.</summary>
	public class CachedBoardRanks :
		CachedBoardData<BoardRankList>
	{
		internal CachedBoardRanks (JamManager manager, String boardId) :
			base (manager, boardId, "boardranks")
		{
		}

		protected override BoardRankList Parse (IDictionary<String, object> data)
		{
			return BoardRankList.FromData (data);
		}
	}
}
