/*
 * Holds one user's best score on one board, read from a response dictionary into read-only
 * properties. The two static methods send "getbestscoreglobal" for a single board or
 * "getbestscores" for several through a Client and build one instance per returned record. Both
 * skip whichever callback is null.
 */
using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	public class BestScoreGlobal
	{
		/// <summary>
		/// Only "userId" and "board" are required. The other strings default to null, score to 0,
		/// and secondaryScore to null when absent.
		/// </summary>
		public BestScoreGlobal (IDictionary<String, object> highscore)
		{
			facebookId = highscore.GetValue<String> ("facebookId", null);
			twitterId = highscore.GetValue<String> ("twitterId", null);
			twitterHandle = highscore.GetValue<String> ("twitterHandle", null);
			userId = highscore.GetRequiredValue<String> ("userId");
			opponentId = highscore.GetValue<String> ("opponentId", null);
			name = highscore.GetValue<String> ("name", null);		
			username = highscore.GetValue<String> ("username", null);		
			firstName = highscore.GetValue<String> ("firstName", null);		
			lastName = highscore.GetValue<String> ("lastName", null);
			board = highscore.GetRequiredValue<String> ("board");
			score = highscore.GetValue<long> ("score", 0);
			secondaryScore = highscore.GetValue<Nullable<long>> ("secondaryScore", null);
		}

		public String facebookId { get; private set; }

		public String twitterId { get; private set; }

		public String twitterHandle { get; private set; }

		public String userId { get; private set; }

		public String opponentId { get; private set; }

		public String name { get; private set; }

		public String username { get; private set; }

		public String firstName { get; private set; }

		public String lastName { get; private set; }

		public String board { get; private set; }

		public long score { get; private set; }

		public Nullable<long> secondaryScore { get; private set; }

		public static void GetBestScoreGlobal (
			Client client,
			String boardId,
			Action<BestScoreGlobal> onSuccess,
			Action<ResponseStatus, String> onFailed)
		{
			IDictionary<String, object> fields;
			{
				fields = new Dictionary<String, object> ();
				fields ["boardId"] = boardId;
			}

			client.SendRequest ("getbestscoreglobal",
				fields,
				delegate (IDictionary<String, object> responseData,
					Boolean success,
					ResponseStatus status) {
					if (!success) {
						// Both callbacks are optional; a null one is simply skipped.
						if (onFailed != null)
							onFailed (status, responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
						return;
					}

					// The whole response dictionary is read as the score record, so "userId" and
					// "board" must sit at its top level.
					var bestScore = new BestScoreGlobal (responseData);

					if (onSuccess != null)
						onSuccess (bestScore);
				});
		}

		public static void GetBestScores (
			Client client,
			String[] boardIds,
			Action<List<BestScoreGlobal>> onSuccess,
			Action<ResponseStatus, String> onFailed)
		{
			IDictionary<String, object> fields;
			{
				fields = new Dictionary<String, object> ();
				// All boards are asked for in one request instead of one request per board.
				fields ["boardIds"] = boardIds;
			}

			client.SendRequest ("getbestscores",
				fields,
				delegate (IDictionary<String, object> responseData,
					Boolean success,
					ResponseStatus status) {
					if (!success) {
						if (onFailed != null)
							onFailed (status, responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
						return;
					}

					var bestScores = new List<BestScoreGlobal> ();

					var scores = responseData.GetRequiredValue<System.Collections.IList> ("bestScores");
					// Results keep the order of the "bestScores" list, one instance per element,
					// which need not match the order of boardIds.
					for (int i = 0; i < scores.Count; i++) {
						IDictionary<String, object> highscore = scores [i] as IDictionary<String, object>;

						var bestScore = new BestScoreGlobal (highscore);

						bestScores.Add (bestScore);
					}

					if (onSuccess != null)
						onSuccess (bestScores);
				});
		}
	}
}
