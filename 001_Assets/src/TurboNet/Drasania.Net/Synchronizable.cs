using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// Player data kept in the TurboNet cloud under its identifier (setuserdata / getuserdata), public or private.
	/// </summary>
	public interface Synchronizable
	{
		String identifier { get; }

		Boolean isPublic { get; }

		Dictionary<String, object> AsDictionary ();

		void FromDictionary (Dictionary<String, object> dictionary);

		/// <summary>Takes in the server's copy; true when the local copy holds what the server lacks (send it back).</summary>
		Boolean Merge (Dictionary<String, object> server);

		/// <summary>Writes the local copy to this device.</summary>
		void Save ();
	}
}
