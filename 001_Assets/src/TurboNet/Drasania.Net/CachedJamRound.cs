using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// A jam round (the current one when roundId is null) from the servlet "getjamround", kept in the user's jam
	/// cache directory.
	/// </summary>
	public class CachedJamRound :
		FileCache<JamRound>
	{
		readonly String roundId;

		public CachedJamRound (String userCacheDirectory, String roundId) :
			base (Paths.Combine (userCacheDirectory, "jamround-" + Paths.RemoveInvalidCharacters (roundId ?? "current") + ".json"))
		{
			this.roundId = roundId;
		}

		protected override TNRequestHandler requestHandler { get { return JamManager.current.requestHandler; } }

		protected override String servlet { get { return "getjamround"; } }

		protected override IDictionary<String, object> requestData {
			get { return new Dictionary<String, object> { { "roundId", roundId } }; }
		}

		protected override JamRound Parse (IDictionary<String, object> data)
		{
			return new JamRound (data.GetRequiredValue<IDictionary<String, object>> ("round"));
		}
	}
}
