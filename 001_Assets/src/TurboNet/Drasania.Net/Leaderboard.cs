using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Drasania.Net
{
	/// <summary>
	/// One board's scores, at most one per user (the best); enumerated best (lowest) first.
	/// </summary>
	public class Leaderboard :
		IEnumerable<Highscore>
	{
		readonly Dictionary<String, Highscore> scores = new Dictionary<String, Highscore> ();

		/// <summary>An empty leaderboard that was never fetched.</summary>
		public Leaderboard (String boardId) : this (boardId, null, DateTime.MinValue)
		{
		}

		internal Leaderboard (String boardId, String cursor, DateTime lastFetched)
		{
			this.boardId = boardId;
			this.cursor = cursor;
			this.lastFetched = lastFetched;
		}

		public String boardId { get; private set; }

		/// <summary>The server's cursor of the page after this one; null when this is the last page.</summary>
		public String cursor { get; private set; }

		public DateTime lastFetched { get; private set; }

		public Boolean didInsertLocalScore { get; set; }

		public Int32 Count { get { return scores.Count; } }

		/// <summary>Keeps the score if its user has no better one here.</summary>
		public void AddScore (Highscore highscore)
		{
			var old = GetScore (highscore.userId);
			if (old == null || highscore.CompareTo (old) < 0) {
				scores [highscore.userId] = highscore;
			}
		}

		/// <summary>
		/// Inserts the user's local score if it was made on this board and beats the user's score here;
		/// returns the inserted entry, or null.
		/// </summary>
		public Highscore AddScore (User user, LocalScores.Score localScore)
		{
			var old = GetScore (user.userId);
			if (!localScore.boardIds.Contains (boardId) || (old != null && localScore.CompareTo (old) >= 0)) {
				return null;
			}
			var facebook = user.GetCredentials<FacebookCredentials> ();
			var twitter = user.GetCredentials<TwitterCredentials> ();
			var highscore = new Highscore (user.userId,
				facebook != null ? facebook.facebookId : null,
				twitter != null ? twitter.twitterId : null,
				twitter != null ? twitter.twitterHandle : null,
				user.name,
				user.username,
				localScore.score,
				localScore.secondaryScore);
			scores [user.userId] = highscore;
			return highscore;
		}

		public Highscore GetScore (String userId)
		{
			Highscore highscore;
			return scores.TryGetValue (userId, out highscore) ? highscore : null;
		}

		public void RemoveScore (String userId)
		{
			scores.Remove (userId);
		}

		public IList<Highscore> GetSortedList ()
		{
			return scores.Values.OrderBy (highscore => highscore).ToList ();
		}

		public IEnumerator<Highscore> GetEnumerator ()
		{
			return GetSortedList ().GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}
	}
}
