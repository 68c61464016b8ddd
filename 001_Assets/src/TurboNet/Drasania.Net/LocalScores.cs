using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Drasania.Net
{
	/// <summary>
	/// The player's best score per board (its first board id), with its replay blob kept in the player's files
	/// until the score is uploaded. Lower scores are better.
	/// </summary>
	public class LocalScores :
		IEnumerable<LocalScores.Score>
	{
		public class Score
		{
			public Score (String scoreId, IList<String> boardIds, IList<String> boardNames, long score, long? secondaryScore)
			{
				uuid = scoreId;
				this.boardIds = boardIds;
				this.boardNames = boardNames;
				this.score = score;
				this.secondaryScore = secondaryScore;
			}

			/// <summary>A score the server already holds.</summary>
			public Score (String scoreId, IList<String> boardIds, IList<String> boardNames, Highscore highscore)
				: this (scoreId, boardIds, boardNames, highscore.score, highscore.secondaryScore)
			{
				uploaded = true;
			}

			public String uuid { get; private set; }

			public IList<String> boardIds { get; internal set; }

			public IList<String> boardNames { get; internal set; }

			public long score { get; private set; }

			public long? secondaryScore { get; private set; }

			public String blobFilePath { get; internal set; }

			public Boolean uploaded { get; set; }

			/// <summary>The users this score passed; only needed until the upload, not saved.</summary>
			public IList<String> passedUserIds { get; set; }

			public IList<String> playedUserIds { get; internal set; }

			public Dictionary<String, String> properties { get; internal set; }

			/// <summary>The replay, or null when there is none or its file is gone.</summary>
			public byte[] GetBlobData ()
			{
				return blobFilePath != null && File.Exists (blobFilePath) ? File.ReadAllBytes (blobFilePath) : null;
			}

			public void DeleteBlobFile ()
			{
				if (blobFilePath != null) {
					File.Delete (blobFilePath);
				}
			}

			public int CompareTo (Highscore other)
			{
				return Compare (other.score, other.secondaryScore);
			}

			public int CompareTo (Score other)
			{
				return Compare (other.score, other.secondaryScore);
			}

			int Compare (long otherScore, long? otherSecondaryScore)
			{
				int result = score.CompareTo (otherScore);
				return result != 0 ? result : (secondaryScore ?? 0).CompareTo (otherSecondaryScore ?? 0);
			}
		}

		readonly List<Score> scores = new List<Score> ();

		public Int32 Count { get { return scores.Count; } }

		public void Add (Score score)
		{
			scores.Add (score);
		}

		/// <summary>
		/// Keeps a new score if it beats the one of its board, moving the blob file (a temporary file) into the player's files;
		/// returns the new score, or null.
		/// </summary>
		public Score AddScore (IList<String> boardIds, IList<String> boardNames, String blobFilePath, long score, long? secondaryScore, IList<String> playedUserIds, Dictionary<String, String> properties)
		{
			var newScore = new Score (UUID.Generate (), boardIds, boardNames, score, secondaryScore) {
				playedUserIds = playedUserIds,
				properties = properties
			};
			if (!Replace (newScore)) {
				return null;
			}
			if (blobFilePath != null) {
				var directory = Path.Combine (Paths.DocumentsPath, "Scores");
				Directory.CreateDirectory (directory);
				newScore.blobFilePath = Path.Combine (directory, newScore.uuid + ".blob");
				File.Move (blobFilePath, newScore.blobFilePath);
			}
			return newScore;
		}

		/// <summary>Keeps a score the server holds if it beats the one of its board; returns it, or null.</summary>
		public Score AddScore (IList<String> boardIds, IList<String> boardNames, Highscore highscore)
		{
			var newScore = new Score (UUID.Generate (), boardIds, boardNames, highscore);
			return Replace (newScore) ? newScore : null;
		}

		Boolean Replace (Score newScore)
		{
			var old = GetScore (newScore.boardIds [0]);
			if (old != null && newScore.CompareTo (old) >= 0) {
				return false;
			}
			if (old != null) {
				RemoveScore (old);
			}
			scores.Add (newScore);
			return true;
		}

		/// <summary>The score whose first board is boardId.</summary>
		public Score GetScore (String boardId)
		{
			return scores.FirstOrDefault (score => score.boardIds [0] == boardId);
		}

		/// <summary>The score made on boardId, among any of its boards (national, regional...).</summary>
		public Score FindScore (String boardId)
		{
			return scores.FirstOrDefault (score => score.boardIds.Contains (boardId));
		}

		/// <summary>Forgets the score and deletes its blob file.</summary>
		public Boolean RemoveScore (Score score)
		{
			if (!scores.Remove (score)) {
				return false;
			}
			score.DeleteBlobFile ();
			return true;
		}

		public void Save (Stream stream)
		{
			var list = new List<object> ();
			foreach (var score in scores) {
				var entry = new Dictionary<String, object> ();
				entry ["uuid"] = score.uuid;
				entry ["boardIds"] = score.boardIds;
				entry ["boardNames"] = score.boardNames;
				entry ["score"] = score.score;
				entry ["secondaryScore"] = score.secondaryScore;
				entry ["blobFilePath"] = score.blobFilePath;
				entry ["uploaded"] = score.uploaded;
				entry ["playedUserIds"] = score.playedUserIds;
				entry ["properties"] = score.properties;
				list.Add (entry);
			}
			JSON.SaveToStream (stream, new Dictionary<String, object> { { "scores", list } });
		}

		public static LocalScores Load (Stream stream)
		{
			var localScores = new LocalScores ();
			var dictionary = JSON.DeserializeString (new StreamReader (stream).ReadToEnd ());
			foreach (IDictionary<String, object> entry in dictionary.GetRequiredValue<List<object>> ("scores")) {
				var properties = entry.GetValue<Dictionary<String, object>> ("properties", null);
				localScores.Add (new Score (entry.GetRequiredValue<String> ("uuid"),
					Strings (entry.GetRequiredValue<List<object>> ("boardIds")),
					Strings (entry.GetRequiredValue<List<object>> ("boardNames")),
					entry.GetRequiredValue<long> ("score"),
					entry.GetValue<long?> ("secondaryScore", null)) {
					blobFilePath = entry.GetValue<String> ("blobFilePath", null),
					uploaded = entry.GetValue<Boolean> ("uploaded", false),
					playedUserIds = Strings (entry.GetValue<List<object>> ("playedUserIds", null)),
					properties = properties == null ? null : properties.ToDictionary (p => p.Key, p => (String)p.Value)
				});
			}
			return localScores;
		}

		static IList<String> Strings (List<object> list)
		{
			return list == null ? null : list.Cast<String> ().ToList ();
		}

		public IEnumerator<Score> GetEnumerator ()
		{
			return scores.GetEnumerator ();
		}

		IEnumerator IEnumerable.GetEnumerator ()
		{
			return GetEnumerator ();
		}
	}
}
