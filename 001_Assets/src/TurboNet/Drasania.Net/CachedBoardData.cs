using System;
using System.Collections.Generic;
using System.Linq;

namespace Drasania.Net
{
	/// <summary>What the server tells of a jam board and its sub-boards, kept in the user's jam cache directory.</summary>
	public abstract class CachedBoardData<T> :
		FileCache<T> where T : class
	{
		readonly JamManager manager;
		readonly String name;
		String[] boardIds = new String[0];

		internal CachedBoardData (JamManager manager, String boardId, String name) :
			base (Paths.Combine (manager.userCacheDirectory, name + "-" + Paths.RemoveInvalidCharacters (boardId) + ".json"))
		{
			this.manager = manager;
			this.name = name;
		}

		/// <summary>The boards to ask for; other boards than before make the data out of date.</summary>
		public void SetBoardIds (String[] boardIds)
		{
			if (!boardIds.SequenceEqual (this.boardIds)) {
				this.boardIds = boardIds;
				MarkOutOfDate ();
			}
		}

		protected override TNRequestHandler requestHandler { get { return manager.requestHandler; } }

		protected override String servlet { get { return "get" + name; } }

		protected override IDictionary<String, object> requestData {
			get { return new Dictionary<String, object> { { "boardIds", boardIds } }; }
		}
	}
}
