/*
 * Reads one jam round from the server's dictionary. Its id, board, round number and start and end
 * times are required, and the times are epoch milliseconds. Other fields fall back to defaults,
 * and each entry under "levels" becomes a Level. The phase and countdown compare server time,
 * where available, against the round's start and end. Each level reports the better of its server
 * score and a local score.
 */
using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// One weekly jam round as the servlet "getjamround" sends it: its boards, its levels with the player's
	/// scores, its opening times, its sponsor event and the previous round.
	/// </summary>
	public class JamRound
	{
		public enum Phase
		{
			NotStarted,
			Open,
			Closed
		}

		public class Level
		{
			internal Level (IDictionary<String, object> data)
			{
				index = data.GetRequiredValue<int> ("index");
				id = data.GetRequiredValue<String> ("id");
				name = data.GetRequiredValue<String> ("name");
				LocalName = data.GetValue<String> ("localName", null);
				// When missing, gameMode is "RACE", laps is 0 and environment is "mountain".
				gameMode = data.GetValue<String> ("gameMode", "RACE");
				laps = data.GetValue<int> ("laps", 0);
				environment = data.GetValue<String> ("environment", "mountain");
				boardId = new BoardId (data.GetRequiredValue<String> ("boardId"));
				trackUrl = data.GetValue<String> ("trackUrl", null);
				score = data.GetValue<long> ("score", 0);
			}

			public int index { get; private set; }

			public String id { get; private set; }

			public String name { get; private set; }

			public String LocalName { get; private set; }

			public String gameMode { get; private set; }

			public int laps { get; private set; }

			public String environment { get; private set; }

			public BoardId boardId { get; private set; }

			/// <summary>Where the track data downloads from, to filename.</summary>
			public String trackUrl { get; private set; }

			/// <summary>
			/// The file name comes from id with invalid characters removed, so id "abc" gives
			/// "jam-abc.zip" under DownloadedTracksPath.
			/// </summary>
			public String filename {
				get { return Paths.Combine (Paths.DownloadedTracksPath, "jam-" + Paths.RemoveInvalidCharacters (id) + ".zip"); }
			}

			readonly long score;

			/// <summary>The player's best score on this level (0 when none): the server's, or a better one raced since.</summary>
			public long GetScore ()
			{
				var localScores = TurboNet.instance.GetLocalScores ();
				var local = localScores != null ? localScores.FindScore (boardId.id) : null;
				// Lower scores are better. With server 90500 and local 88000 this returns 88000.
				// With server 0 and local 88000 it returns 88000. With no local score it returns
				// the server's.
				return local != null && (score <= 0 || local.score < score) ? local.score : score;
			}

			public String GetScoreText ()
			{
				// A score of 0 or less is passed as null with "-" as the fallback text.
				return RaceTimeUtil.FormatScore (GetScore () > 0 ? GetScore () : (long?)null, "-");
			}

			public TrackDescriptor CreateTrackDescriptor ()
			{
				return new TrackDescriptor (this, filename, laps, name, boardId, environment);
			}
		}

		internal JamRound (IDictionary<String, object> data)
		{
			id = data.GetRequiredValue<String> ("id");
			boardId = new BoardId (data.GetRequiredValue<String> ("boardId"));
			roundNumber = data.GetRequiredValue<long> ("roundNumber");
			startTime = FromMilliseconds (data.GetRequiredValue<long> ("startTime"));
			endTime = FromMilliseconds (data.GetRequiredValue<long> ("endTime"));
			eventId = data.GetValue<String> ("eventId", null);
			previousRoundId = data.GetValue<String> ("previousRoundId", null);
			premiumRoundsLeft = data.GetValue<long> ("premiumRoundsLeft", 0);
			division = data.GetValue<int> ("division", 0);
			var levelList = new List<Level> ();
			// Without "levels" the round has no levels. Each entry must be a dictionary, or the
			// cast throws.
			foreach (var level in data.GetValue<IList<object>> ("levels", new List<object> ())) {
				levelList.Add (new Level ((IDictionary<String, object>)level));
			}
			levels = levelList.ToArray ();
		}

		static DateTime FromMilliseconds (long milliseconds)
		{
			// Counts from the Unix epoch in UTC, so 86400000 gives 2 January 1970, 00:00 UTC.
			return new DateTime (1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddMilliseconds (milliseconds);
		}

		public String id { get; private set; }

		public BoardId boardId { get; private set; }

		public long roundNumber { get; private set; }

		public DateTime startTime { get; private set; }

		public DateTime endTime { get; private set; }

		public Level[] levels { get; private set; }

		public String eventId { get; private set; }

		public String previousRoundId { get; private set; }

		public long premiumRoundsLeft { get; private set; }

		/// <summary>The player's jam division in this round (0 when not known).</summary>
		public int division { get; private set; }

		public Boolean isClosed { get { return GetPhaseFromCurrentTime () == Phase.Closed; } }

		public Phase GetPhaseFromCurrentTime ()
		{
			var now = TimeUtil.serverTimeIfAvailable;
			// The round counts as open from exactly startTime and as closed from exactly endTime.
			return now < startTime ? Phase.NotStarted : now < endTime ? Phase.Open : Phase.Closed;
		}

		/// <summary>How long until the round opens or ends, or that it is over.</summary>
		public String GetJamTimeText (Boolean isCurrentRound)
		{
			var phase = GetPhaseFromCurrentTime ();
			if (phase == Phase.Closed) {
				return isCurrentRound ? "Next round starts soon" : "Round over";
			}
			// Seconds are dropped, so 1 day, 3 hours, 5 minutes and 40 seconds left reads "Ends in
			// 1d 03h 05m".
			var left = (phase == Phase.NotStarted ? startTime : endTime) - TimeUtil.serverTimeIfAvailable;
			return String.Format (phase == Phase.NotStarted ? "Starts in {0}d {1:00}h {2:00}m" : "Ends in {0}d {1:00}h {2:00}m", left.Days, left.Hours, left.Minutes);
		}
	}
}
