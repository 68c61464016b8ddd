/*
 * Cached highscore entry whose properties are filled in from inside the assembly through internal
 * setters. Its Equals override compares all twelve properties by value, so two entries count as
 * equal only when every field matches.
 */
using System;

namespace Drasania.Net
{
	public class BetterHighscore :
		CachedItem<BetterHighscore>
	{
		/// <summary>
		/// A new instance has every string null and every number zero until the setters are called.
		/// </summary>
		public BetterHighscore ()
		{
		}

		public string facebookId { get; internal set; }

		public string twitterId { get; internal set; }

		public string twitterHandle { get; internal set; }

		public string userId { get; internal set; }

		public string opponentUserId { get; internal set; }

		public string name { get; internal set; }

		public string username { get; internal set; }

		public string firstName { get; internal set; }

		public string lastName { get; internal set; }
		
		public long score { get; internal set; }

		public Nullable<long> secondaryScore { get; internal set; }

		public long attempts { get; internal set; }

		public override bool Equals (BetterHighscore other)
		{
			// Strings compare by value, and the nullable secondaryScore counts two nulls as equal
			// but a null and a number as different.
			return facebookId == other.facebookId
				&& twitterId == other.twitterId
				&& twitterHandle == other.twitterHandle
				&& userId == other.userId
				&& opponentUserId == other.opponentUserId
				&& name == other.name
				&& username == other.username
				&& firstName == other.firstName
				&& lastName == other.lastName
				&& score == other.score
				&& secondaryScore == other.secondaryScore
				&& attempts == other.attempts;
		}
	}
}
