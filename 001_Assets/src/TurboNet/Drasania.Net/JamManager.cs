using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// The signed-in player's jam: the current round, the player's division, the ranks and leaders of the jam
	/// boards (cached under Paths.DocumentsPath/Jam/userId) and the event email registration.
	/// </summary>
	public class JamManager
	{
		/// <summary>The manager of the signed-in player (the latest made).</summary>
		internal static JamManager current { get; private set; }

		internal readonly TNRequestHandler requestHandler;
		readonly Dictionary<String, CachedBoardRanks> boardRanks = new Dictionary<String, CachedBoardRanks> ();
		readonly Dictionary<String, CachedBoardLeaders> boardLeaders = new Dictionary<String, CachedBoardLeaders> ();

		/// <summary>requestHandler sends the player's credentials.</summary>
		public JamManager (TNRequestHandler requestHandler, String userId)
		{
			this.requestHandler = requestHandler;
			current = this;
			userCacheDirectory = Paths.Combine (Paths.DocumentsPath, "Jam", Paths.RemoveInvalidCharacters (userId));
			jamDivision = new JamDivision (Paths.Combine (userCacheDirectory, "division.json"));
			cachedJamRound = new CachedJamRound (userCacheDirectory, null);
			cachedJamRound.onUpdated = round => jamDivision.Update (round.division);
			premiumJam = new PremiumJam (this);
		}

		public String userCacheDirectory { get; private set; }

		public CachedJamRound cachedJamRound { get; private set; }

		public JamDivision jamDivision { get; private set; }

		public PremiumJam premiumJam { get; private set; }

		public CachedBoardRanks GetCachedBoardRanks (String boardId)
		{
			return boardRanks.GetOrAdd (boardId, () => new CachedBoardRanks (this, boardId));
		}

		public CachedBoardLeaders GetCachedBoardLeaders (String boardId)
		{
			return boardLeaders.GetOrAdd (boardId, () => new CachedBoardLeaders (this, boardId));
		}

		/// <summary>Registers the player's email for the current event (servlet "registereventemail"); poll the answer.</summary>
		public Pollable RegisterEmail (String email, Boolean subscribeToSponsor, Action onSuccess, Action<String> onFailed)
		{
			var data = new Dictionary<String, object> {
				{ "email", email },
				{ "subscribeToSponsor", subscribeToSponsor }
			};
			requestHandler.SendRequest ("registereventemail", data, delegate(IDictionary<String, object> responseData, Boolean success, ResponseStatus status) {
				if (success) {
					onSuccess ();
				} else {
					onFailed (responseData.GetValue<String> ("errorMessage", status.ToString ()));
				}
			});
			return requestHandler;
		}
	}
}
