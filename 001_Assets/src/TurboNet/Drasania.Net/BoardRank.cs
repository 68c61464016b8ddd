using System;

namespace Drasania.Net
{
	/// <summary>The player's rank on a board and the board's number of scores; empty when unknown.</summary>
	public struct BoardRank
	{
		internal BoardRank (long? rank, long? numberOfScores)
		{
			this.rank = rank;
			this.numberOfScores = numberOfScores;
		}

		public long? rank { get; private set; }

		public long? numberOfScores { get; private set; }
	}
}
