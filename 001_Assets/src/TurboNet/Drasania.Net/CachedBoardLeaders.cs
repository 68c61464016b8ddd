using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>The leaders of a jam board and its sub-boards, kept in the user's jam cache directory.</summary>
	public class CachedBoardLeaders :
		CachedBoardData<BoardLeaders>
	{
		internal CachedBoardLeaders (JamManager manager, String boardId) :
			base (manager, boardId, "boardleaders")
		{
		}

		protected override BoardLeaders Parse (IDictionary<String, object> data)
		{
			return BoardLeaders.FromData (data);
		}
	}
}
