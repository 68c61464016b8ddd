using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// A race challenge between the player and one opponent as the servlet "getchallenges" sends it: whose turn
	/// it is (the status seen by the player), the record of won and lost rounds, the reward of a won round not
	/// yet collected, and the seed of the track of the current round.
	/// </summary>
	public class Challenge
	{
		public enum Status
		{
			Invited,
			Active,
			WaitingForOpponent
		}

		public class Opponent
		{
			internal Opponent (IDictionary<String, object> data)
			{
				userId = data.GetRequiredValue<String> ("userId");
				username = data.GetValue<String> ("username", null);
				name = data.GetValue<String> ("name", null);
				facebookId = data.GetValue<String> ("facebookId", null);
				twitterId = data.GetValue<String> ("twitterId", null);
				twitterHandle = data.GetValue<String> ("twitterHandle", null);
				level = data.GetValue<long> ("level", 1);
				levelProgress = data.GetValue<double> ("experienceProgress", 0);
			}

			public String userId { get; private set; }

			public String username { get; private set; }

			public String name { get; private set; }

			public String facebookId { get; private set; }

			public String twitterId { get; private set; }

			public String twitterHandle { get; private set; }

			public long level { get; private set; }

			public double levelProgress { get; private set; }
		}

		internal Challenge (IDictionary<String, object> data)
		{
			id = data.GetRequiredValue<String> ("id");
			status = (Status)Enum.Parse (typeof(Status), data.GetRequiredValue<String> ("status"));
			opponent = new Opponent (data.GetRequiredValue<Dictionary<String, object>> ("opponent"));
			rewardId = data.GetValue<String> ("rewardId", null);
			wins = data.GetValue<long> ("wins", 0);
			losses = data.GetValue<long> ("losses", 0);
			seed = data.GetRequiredValue<long> ("seed");
		}

		public String id { get; private set; }

		public Status status { get; private set; }

		public Opponent opponent { get; private set; }

		/// <summary>The reward of a round the player won, until it is collected; null when there is none.</summary>
		public String rewardId { get; private set; }

		public long wins { get; private set; }

		public long losses { get; private set; }

		/// <summary>Picks the track of the current round: both players race the same one.</summary>
		public long seed { get; private set; }
	}
}
