using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// A race challenge between the player and one opponent as the servlet "getchallenges" sends it: whose turn
	/// it is (the status seen by the player), the record of won and lost rounds, the reward of a won round not
	/// yet collected, the seed of the track of the current round and whether the opponent has raced it.
	/// </summary>
	public class Challenge
	{
		public enum Status
		{
			Invited,
			Active,
			WaitingForOpponent
		}

		public class Opponent :
			UserIdentity
		{
			internal Opponent (IDictionary<String, object> data) :
				base (data)
			{
				level = data.GetValue<long> ("level", 1);
				levelProgress = data.GetValue<double> ("experienceProgress", 0);
			}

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
			opponentRaced = data.GetValue<bool> ("opponentRaced", false);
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

		/// <summary>True when the opponent has raced the current round: the player races the opponent's run.</summary>
		public bool opponentRaced { get; private set; }
	}
}
