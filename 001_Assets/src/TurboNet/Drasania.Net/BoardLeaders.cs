using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>The leader of each of a set of boards, as the servlet "getboardleaders" sends them.</summary>
	public class BoardLeaders
	{
		public readonly Dictionary<String, BoardLeader> dict = new Dictionary<String, BoardLeader> ();

		internal static BoardLeaders FromData (IDictionary<String, object> data)
		{
			var leaders = new BoardLeaders ();
			foreach (IDictionary<String, object> highscore in data.GetValue<IList<object>> ("leaders", new List<object> ())) {
				var leader = new BoardLeader (new BestScoreGlobal (highscore));
				leaders.dict [leader.boardId] = leader;
			}
			return leaders;
		}
	}
}
