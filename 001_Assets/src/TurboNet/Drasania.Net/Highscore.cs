/*
 * Holds per-board highscore records and fetches them with "gethighscores". GetHighscores sends the
 * request and immediately returns records cached from earlier responses for the same user and
 * boards. Fresh records arrive later through onSuccess and also overwrite a static cache keyed by
 * userId + "/" + boardId. Parsed records carry only board, scores and attempts, while the public
 * constructor fills the identity fields instead. CompareTo orders by score, then by secondary
 * score with a missing value counted as 0.
 */
using System;
using System.Collections.Generic;

namespace Drasania.Net
{
    public class Highscore : IComparable<Highscore>
    {
        public string boardId { get; private set; }
        public string userId { get; private set; }
        public string name;
        public string username;
        public string facebookId { get; private set; }
        public string twitterId { get; private set; }
        public string twitterHandle { get; private set; }
        public bool isFriend;
        public long score { get; private set; }
        public long? secondaryScore { get; private set; }
        public long attempts { get; private set; }

        /// <summary>
        /// Used by the object initializer in GetHighscores, which can assign the private setters
        /// from inside the class.
        /// </summary>
        private Highscore()
        {
        }

        public Highscore(string userId, string facebookId, string twitterId, string twitterHandle, string name, string username, long score, long? secondaryScore)
        {
            this.userId = userId;
            this.facebookId = facebookId;
            this.twitterId = twitterId;
            this.twitterHandle = twitterHandle;
            this.name = name;
            this.username = username;
            this.score = score;
            this.secondaryScore = secondaryScore;
 
        }

        /// <summary>
        /// Static, so it is shared by every client and caller. Entries are overwritten but never
        /// removed here.
        /// </summary>
        private static Dictionary<string, Highscore> cachedHighscores = new Dictionary<string, Highscore>();

        /// <summary>
        /// Ascending order. For example, 100 against 100 falls through to secondary scores, where
        /// null against 5 compares 0 with 5 and returns -1.
        /// </summary>
        public int CompareTo(Highscore otherHighscore)
        {
            int compareResult = score.CompareTo(otherHighscore.score);

            if (compareResult == 0)
            {
                compareResult = (secondaryScore ?? 0).CompareTo(otherHighscore.secondaryScore ?? 0);
            }

            return compareResult;
        }

        public static List<Highscore> GetHighscores(AuthenticatedClient client, List<string> boardIds, Action<List<Highscore>> onSuccess)
        {
            // The shorter overloads pass null for onFailed and userId.
            return GetHighscores(client, boardIds, onSuccess, null);
        }

        public static List<Highscore> GetHighscores(AuthenticatedClient client, List<string> boardIds, Action<List<Highscore>> onSuccess, Action<ResponseStatus, string> onFailed)
        {
            return GetHighscores(client, boardIds, null, onSuccess, onFailed);
        }

        public static List<Highscore> GetHighscores(AuthenticatedClient client, List<string> boardIds, string userId, Action<List<Highscore>> onSuccess, Action<ResponseStatus, string> onFailed)
        {
            IDictionary<string, object> parameters = new Dictionary<string, object>();
            parameters["boardIds"] = boardIds;
            // With a null userId, the cache key starts with "/"; for example, board "b1" is stored
            // as "/b1".
            parameters["userId"] = userId;

            client.SendRequest("gethighscores", parameters,
               ((IDictionary<string, object> responseData, bool success, ResponseStatus status) =>
               {
                   if (!success)
                   {
                       // Failures are silent when onFailed is null. A response without a message
                       // reports the default text.
                       if (onFailed != null)
                           onFailed(status, responseData.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!"));
                   }
                   else
                   {
                       var records = responseData.GetRequiredValue<List<object>>("highscores");

                       List<Highscore> highscores = new List<Highscore>();
                       foreach (var record in records)
                       {
                           // A record that is not a dictionary, or that lacks boardId, throws
                           // inside this callback instead of reaching onFailed.
                           var columns = (Dictionary<string, object>)record;
                           var highscore = new Highscore
                              {
                                boardId = columns.GetRequiredValue<string>("boardId"),
                                score = columns.GetValue<long>("score", 0),
                                secondaryScore = columns.GetValue<long?>("secondaryScore", null),
                                attempts = columns.GetValue<long>("attempts", 0),
                              };
                           cachedHighscores[userId + "/" + highscore.boardId] = highscore;
                           highscores.Add(highscore);
                       }

                       onSuccess(highscores);
                   }
               }));

            // Boards with no cached entry are skipped, so the result can be shorter than boardIds.
            // It is empty for boards never fetched before, and its order follows boardIds.
            List<Highscore> cached = new List<Highscore>();
            foreach (var id in boardIds)
            {
                if (cachedHighscores.ContainsKey(userId + "/" + id))
                {
                    cached.Add(cachedHighscores[userId + "/" + id]);
                }
            }
            return cached;
        }
    }
}
