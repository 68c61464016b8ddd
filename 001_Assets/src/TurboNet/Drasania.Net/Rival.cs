/*
 * Fetches a board's rivals from the getrivals servlet and builds one Rival per highscore entry.
 * The latest parsed list for each board id is kept in a static cache. GetRivals returns that
 * cached list at once, while the fresh answer arrives later through onSuccess or onFailed.
 */
using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// A user just ahead of the player on a board.
	/// </summary>
	public class Rival :
		UserIdentity
	{
		/// <summary>
		/// Shared by all clients. An entry is replaced only by a fully parsed answer, so a failed
		/// or malformed reply keeps the old list.
		/// </summary>
		static readonly Dictionary<String, IList<Rival>> cachedRivals = new Dictionary<String, IList<Rival>> ();

		Rival (IDictionary<String, object> highscore) :
			base (highscore)
		{
			score = highscore.GetRequiredValue<long> ("score");
			secondaryScore = highscore.GetValue<long?> ("secondaryScore", null);
			// A missing rank reads as 0.
			rank = highscore.GetValue<long> ("rank", 0);
		}

		public long score { get; private set; }

		public long? secondaryScore { get; private set; }

		public long rank { get; private set; }

		/// <summary>
		/// Asks for the board's rivals (at most limit) and returns right away those the last answer gave.
		/// </summary>
		public static IList<Rival> GetRivals (AuthenticatedClient client, String boardId, Int32 limit, Action<IList<Rival>> onSuccess, Action<ResponseStatus, String> onFailed)
		{
			IDictionary<String, object> fields = new Dictionary<String, object> ();
			fields ["boardId"] = boardId;
			fields ["limit"] = limit;

			client.SendRequest ("getrivals",
				fields,
				delegate (IDictionary<String, object> responseData, Boolean success, ResponseStatus status) {
					if (!success) {
						onFailed (status, responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
						return;
					}
					var rivals = new List<Rival> ();
					// One bad entry fails the whole answer as INVALID_RESPONSE, and nothing is
					// cached.
					try {
						foreach (IDictionary<String, object> highscore in responseData.GetRequiredValue<List<object>> ("rivals")) {
							rivals.Add (new Rival (highscore));
						}
					} catch (Exception e) {
						onFailed (ResponseStatus.INVALID_RESPONSE, e.Message);
						return;
					}
					cachedRivals [boardId] = rivals;
					onSuccess (rivals);
				});

			IList<Rival> cached;
			// The first call for a board gets an empty list, not null.
			return cachedRivals.TryGetValue (boardId, out cached) ? cached : new List<Rival> ();
		}
	}
}
