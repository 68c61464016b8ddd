using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// The signed-in player's race challenges on the server: lists them, creates, plays, rewards and deletes
	/// them. Answers arrive while it is polled.
	/// </summary>
	public class ChallengeManager : Pollable
	{
		readonly TNRequestHandler requestHandler;

		/// <summary>requestHandler sends the player's credentials.</summary>
		public ChallengeManager (TNRequestHandler requestHandler)
		{
			this.requestHandler = requestHandler;
		}

		public void Poll ()
		{
			requestHandler.Poll ();
		}

		/// <summary>The player's challenges and the time (ms) their list last changed (servlet "getchallenges").</summary>
		public void GetChallenges (Action<List<Challenge>, long> onSuccess, Action<ResponseStatus, String> onFailed)
		{
			Send ("getchallenges", new Dictionary<String, object> (), delegate(IDictionary<String, object> responseData) {
				var challenges = new List<Challenge> ();
				foreach (object challenge in responseData.GetRequiredValue<List<object>> ("challenges")) {
					challenges.Add (new Challenge ((IDictionary<String, object>)challenge));
				}
				onSuccess (challenges, responseData.GetValue<long> ("modificationDate", 0));
			}, onFailed);
		}

		/// <summary>Invites the user to a challenge; the player races first (servlet "createchallenge").</summary>
		public void CreateChallenge (String opponentUserId, Action onSuccess, Action<ResponseStatus, String> onFailed)
		{
			var data = new Dictionary<String, object> { { "opponentUserId", opponentUserId } };
			Send ("createchallenge", data, responseData => onSuccess (), onFailed);
		}

		/// <summary>Sends the player's time of the current round (servlet "playchallenge"), and its run (the replay) to the
		/// "uploadUrl" the answer gives, as a highscore sends its run; an invitation is accepted so.</summary>
		public void PlayChallenge (String challengeId, float time, byte[] run, Action onSuccess, Action<ResponseStatus, String> onFailed)
		{
			var data = new Dictionary<String, object> { { "challengeId", challengeId }, { "time", time } };
			Send ("playchallenge", data, delegate(IDictionary<String, object> responseData) {
				var url = responseData.GetValue<String> ("uploadUrl", null);
				if (url == null) {
					onSuccess ();
				} else {
					Send (url, data, uploaded => onSuccess (), onFailed, run);
				}
			}, onFailed);
		}

		/// <summary>Collects the reward of the player's won round (servlet "collectchallengereward").</summary>
		public void CollectReward (String challengeId, String rewardId, Action onSuccess, Action<ResponseStatus, String> onFailed)
		{
			var data = new Dictionary<String, object> { { "challengeId", challengeId }, { "rewardId", rewardId } };
			Send ("collectchallengereward", data, responseData => onSuccess (), onFailed);
		}

		/// <summary>Ends the challenge for both players (servlet "deletechallenge").</summary>
		public void DeleteChallenge (String challengeId, Action onSuccess, Action<ResponseStatus, String> onFailed)
		{
			var data = new Dictionary<String, object> { { "challengeId", challengeId } };
			Send ("deletechallenge", data, responseData => onSuccess (), onFailed);
		}

		void Send (String servlet, Dictionary<String, object> data, Action<IDictionary<String, object>> onSuccess, Action<ResponseStatus, String> onFailed, byte[] blob = null)
		{
			requestHandler.SendRequest (servlet, data, delegate(IDictionary<String, object> responseData, Boolean success, ResponseStatus status) {
				if (success) {
					onSuccess (responseData);
				} else {
					onFailed (status, responseData.GetValue<String> ("errorMessage", "MISSING ERROR MESSAGE!"));
				}
			}, blob == null ? null : "blob", blob);
		}
	}
}
