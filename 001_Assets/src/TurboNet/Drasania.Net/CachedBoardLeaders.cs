using System;
using System.Collections.Generic;
using System.Linq;

namespace Drasania.Net
{
	/// <summary>The leaders of a jam board and its sub-boards, kept in the user's jam cache directory.</summary>
	public class CachedBoardLeaders :
		FileCache<BoardLeaders>
	{
		readonly JamManager manager;
		String[] boardIds = new String[0];

		internal CachedBoardLeaders (JamManager manager, String boardId) :
			base (Paths.Combine (manager.userCacheDirectory, "boardleaders-" + Paths.RemoveInvalidCharacters (boardId) + ".json"))
		{
			this.manager = manager;
		}

		/// <summary>The boards to ask for; other boards than before make the leaders out of date.</summary>
		public void SetBoardIds (String[] boardIds)
		{
			if (!boardIds.SequenceEqual (this.boardIds)) {
				this.boardIds = boardIds;
				MarkOutOfDate ();
			}
		}

		protected override TNRequestHandler requestHandler { get { return manager.requestHandler; } }

		protected override String servlet { get { return "getboardleaders"; } }

		protected override IDictionary<String, object> requestData {
			get { return new Dictionary<String, object> { { "boardIds", boardIds } }; }
		}

		protected override BoardLeaders Parse (IDictionary<String, object> data)
		{
			return BoardLeaders.FromData (data);
		}
	}
}
