/*
 * Builds a board-id-to-rank lookup from the server's "ranks" list; a missing list gives an empty
 * lookup.
 */
using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>The player's ranks on a set of boards, as the servlet "getboardranks" sends them.</summary>
	public class BoardRankList
	{
		readonly Dictionary<String, BoardRank> ranks = new Dictionary<String, BoardRank> ();

		internal static BoardRankList FromData (IDictionary<String, object> data)
		{
			var list = new BoardRankList ();
			foreach (IDictionary<String, object> rank in data.GetValue<IList<object>> ("ranks", new List<object> ())) {
				// Each entry needs a boardId, while rank and numberOfScores may be absent; a
				// repeated boardId replaces the earlier entry.
				list.ranks [rank.GetRequiredValue<String> ("boardId")] = new BoardRank (rank.GetValue<long?> ("rank", null), rank.GetValue<long?> ("numberOfScores", null));
			}
			return list;
		}

		public BoardRank GetRankByBoardId (String boardId)
		{
			BoardRank rank;
			// An unknown board id gives a default BoardRank, whose rank and numberOfScores are
			// both null.
			ranks.TryGetValue (boardId, out rank);
			return rank;
		}
	}
}
