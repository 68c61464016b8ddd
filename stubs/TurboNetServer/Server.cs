// Stand-in for the servers the game talks to: the TurboNet game server (servlets under /turbonet/), Twitter's
// REST API (/twitter/1.1/) and Facebook's Graph API (/graph/), on 127.0.0.1. Every answer is computed from the
// request and from what the server keeps in memory for the run: users (created at their first provider login),
// their data by key, highscores per board (lower is better) with their blobs, follows between users, race
// challenges between two users, the event emails users register, and the tweets and follows of Twitter accounts.
// Jam rounds are computed from the date (a round a week) and the game's installed tracks, with the jam event the
// setting JAM_EVENT names. Run as a program, it prints a line for each request it answers.
// Division descriptions and downloadable tracks come from the game's content (StreamingAssets).
// Access tokens of the sign-in stand-ins name their account: Facebook "fb-<facebookId>", Twitter "tw-<twitterId>".
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace TurboNetServer
{
    public class Server
    {
        /// <summary>
        /// Parses the port from the first argument (8642 when there is none) and then sleeps
        /// forever. The listener runs on pool tasks, so returning from Main would end the process
        /// and stop the server.
        /// </summary>
        public static void Main(string[] args)
        {
            var server = new Server();
            server.log = Console.Out;
            server.Start(args.Length > 0 ? int.Parse(args[0]) : 8642);
            Console.WriteLine("TurboNet, Twitter and Facebook Graph stand-in on http://127.0.0.1:" + server.port + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        /// <summary>
        /// One record per player. userId and password are random ids handed out at the first login
        /// and checked on every later request. ids maps a provider name ("facebook", "twitter",
        /// "gamecenter", "googleplay") to that provider's account id. Every data value is kept as
        /// text. publicKeys names the data keys other users may read, and following holds userIds
        /// in the order they were followed.
        /// </summary>
        class UserRecord
        {
            public string userId, password, name, username, twitterHandle;
            public readonly Dictionary<string, string> ids = new Dictionary<string, string>(); // provider -> id
            public readonly Dictionary<string, string> data = new Dictionary<string, string>();
            public readonly HashSet<string> publicKeys = new HashSet<string>();
            public readonly List<string> following = new List<string>();
            public string eventEmail;
            public bool subscribeToSponsor;
            /// <summary>
            /// Gives null when the user has no account with that provider; ByProvider relies on
            /// this and on never searching for a null id.
            /// </summary>
            public string Id(string provider) { string id; return ids.TryGetValue(provider, out id) ? id : null; }
        }

        /// <summary>
        /// One player's entry on one board. A lower score is better and secondaryScore breaks ties.
        /// blob is the replay, filled in by the later upload or left null for blobless scores.
        /// opponentId is the first playedUserId sent.
        /// </summary>
        class ScoreRecord
        {
            public string userId, opponentId;
            public long score;
            public long? secondaryScore;
            public byte[] blob;
        }

        /// <summary>
        /// Two users' running challenge. times and runs hold only the current round and are cleared
        /// when the round's second race ends. wins counts rounds won per userId, rewards holds each
        /// winner's uncollected reward id, and seed is replaced each round.
        /// </summary>
        class ChallengeRecord
        {
            public string id, challengerId, opponentId;
            public long seed;
            public bool accepted; // the opponent raced once
            public readonly Dictionary<string, float> times = new Dictionary<string, float>(); // the current round's, by userId
            public readonly Dictionary<string, byte[]> runs = new Dictionary<string, byte[]>(); // the replays of the current round's races, by userId
            public readonly Dictionary<string, long> wins = new Dictionary<string, long>();
            public readonly Dictionary<string, string> rewards = new Dictionary<string, string>(); // uncollected, by userId
        }

        /// <summary>
        /// Carries the result code that TurboNet puts in "result" in place of SUCCESS. Only
        /// TurboNet catches it; any other exception reaches Handle and becomes an HTTP 500.
        /// </summary>
        class Refusal : Exception
        {
            public readonly string status;
            public Refusal(string status, string message) : base(message) { this.status = status; }
        }

        /// <summary>
        /// What Handle writes back. body must be set, because Handle reads its length for
        /// Content-Length.
        /// </summary>
        class Reply
        {
            public int status = 200;
            public string type = "application/json";
            public byte[] body;
        }

        /// <summary>
        /// PageSize is the fixed page of getleaderboard and the default page of getfollowing;
        /// TwitterPageSize is the page of friends/list.
        /// </summary>
        const int PageSize = 50, TwitterPageSize = 20;
        static readonly JsonSerializerOptions jsonOptions = new JsonSerializerOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };

        /// <summary>
        /// Handle holds this lock around all routing, so the collections below are touched by one
        /// request at a time even though requests run on separate pool tasks.
        /// </summary>
        readonly object gate = new object();
        readonly List<UserRecord> users = new List<UserRecord>();
        /// <summary>
        /// boardId -&gt; userId -&gt; that user's best score, so each user has at most one entry
        /// per board.
        /// </summary>
        readonly Dictionary<string, Dictionary<string, ScoreRecord>> boards = new Dictionary<string, Dictionary<string, ScoreRecord>>();
        /// <summary>
        /// Keyed like "board1\n&lt;userId&gt;". The count rises on every sethighscore call, even
        /// when the score is not better or its upload never arrives.
        /// </summary>
        readonly Dictionary<string, long> attempts = new Dictionary<string, long>(); // board + "\n" + userId
        /// <summary>
        /// A pending score upload: the board ids joined by "\n", and a one-element array with the
        /// score. Consumed by "upload/&lt;token&gt;".
        /// </summary>
        readonly Dictionary<string, KeyValuePair<string, ScoreRecord[]>> uploads = new Dictionary<string, KeyValuePair<string, ScoreRecord[]>>(); // token -> boards, score
        readonly Dictionary<string, long> premiumRounds = new Dictionary<string, long>(); // userId -> premium jam rounds left
        readonly Dictionary<string, string> powerUsers = new Dictionary<string, string>(); // twitterId -> handle and followers
        readonly HashSet<string> usedGiftCodes = new HashSet<string>(); // userId + "\n" + code
        readonly List<ChallengeRecord> challenges = new List<ChallengeRecord>();
        readonly Dictionary<string, long> challengesModified = new Dictionary<string, long>(); // userId -> ms
        readonly Dictionary<string, ChallengeRecord> runUploads = new Dictionary<string, ChallengeRecord>(); // token -> the challenge whose round's run it uploads
        /// <summary>
        /// Each tweet is the same dictionary that statuses/update returned.
        /// </summary>
        readonly Dictionary<string, List<object>> tweets = new Dictionary<string, List<object>>(); // twitterId -> tweets, oldest first
        readonly Dictionary<string, List<string>> twitterFollows = new Dictionary<string, List<string>>(); // twitterId -> followed twitterIds
        /// <summary>
        /// Incremented before use, so the first tweet gets id 1.
        /// </summary>
        long lastTweetId;
        /// <summary>
        /// Milliseconds; kept strictly increasing by TouchChallenge.
        /// </summary>
        long lastModification;
        readonly Random random = new Random();
        /// <summary>
        /// Null until Start; Stop needs Start to have run.
        /// </summary>
        HttpListener listener;

        /// <summary>The premium gift codes the server issued, with their premium rounds: the setting PREMIUM_GIFT_CODES ("code=rounds,...").</summary>
        public readonly Dictionary<string, int> premiumGiftCodes = (Environment.GetEnvironmentVariable("PREMIUM_GIFT_CODES") ?? "")
            .Split(',', StringSplitOptions.RemoveEmptyEntries).Select(c => c.Split('=')).ToDictionary(c => c[0], c => int.Parse(c[1]));

        /// <summary>The app id the Graph stand-in answers: the setting FACEBOOK_APP_ID.</summary>
        public string facebookAppId = Environment.GetEnvironmentVariable("FACEBOOK_APP_ID") ?? "123456789012345";

        /// <summary>When round 1 of the jam started (a Monday), and the length of a round: the setting JAM_ROUND_MINUTES, a week by default.</summary>
        public DateTime jamStart = new DateTime(2024, 1, 1, 0, 0, 0, DateTimeKind.Utc);
        /// <summary>
        /// The default 10080 minutes is 7 × 24 × 60, one week. RoundNumber divides elapsed time by
        /// this length.
        /// </summary>
        public TimeSpan jamRoundLength = TimeSpan.FromMinutes(double.Parse(Environment.GetEnvironmentVariable("JAM_ROUND_MINUTES") ?? "10080"));

        /// <summary>The jam event of the current round: the setting JAM_EVENT, a JSON file {"id", "texts": {...}, "files": {name: file beside it}}; none by default.</summary>
        public string jamEvent = Environment.GetEnvironmentVariable("JAM_EVENT");

        /// <summary>Where each request answered is printed (servlet or path, and the result); nowhere when null.</summary>
        public TextWriter log;

        /// <summary>
        /// Set only after the listener has started, so a reader sees the real port even when Start
        /// was given 0.
        /// </summary>
        public int port { get; private set; }

        /// <summary>Listens on 127.0.0.1:port (0 = a free port, then read `port`).</summary>
        public void Start(int port)
        {
            // For 0, a throwaway TcpListener binds any free loopback port, reads which one it got
            // and releases it, so the HttpListener prefix can name a concrete number.
            if (port == 0) {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            this.port = port;
            // Accepting runs on a pool task, so Start returns at once.
            Task.Run(Loop);
        }

        public void Stop()
        {
            // Closing the listener makes the pending GetContextAsync throw, which ends Loop.
            listener.Close();
        }

        async Task Loop()
        {
            // Each request goes to its own task, so a slow request doesn't hold up accepting the
            // next one. The catch ends the loop on any accept failure, such as the one Stop
            // causes.
            while (true) {
                HttpListenerContext context;
                try {
                    context = await listener.GetContextAsync();
                } catch (Exception) {
                    return;
                }
                _ = Task.Run(() => Handle(context));
            }
        }

        /// <summary>
        /// Routes by path prefix. Game-server servlets always answer HTTP 200 with their outcome in
        /// "result", while the Twitter, Graph, picture, track and event paths build their own
        /// replies. Anything thrown while routing becomes a 500 whose body holds the exception
        /// text.
        /// </summary>
        void Handle(HttpListenerContext context)
        {
            Reply reply;
            string outcome = null;
            try {
                var path = context.Request.Url.AbsolutePath;
                // The body is read before taking the lock, so a slow upload doesn't block other
                // requests.
                var form = ReadForm(context.Request);
                lock (gate) {
                    // Substring(10) drops "/turbonet/", leaving names like "login/facebook" or
                    // "upload/<token>".
                    if (path.StartsWith("/turbonet/")) {
                        var answer = TurboNet(path.Substring(10), form);
                        // Used only for the log: the result code plus any error message, e.g.
                        // "SUCCESS" or "FAILED Unknown user".
                        outcome = (answer["result"] + " " + Get(answer, "errorMessage")).TrimEnd();
                        reply = Json(answer);
                    } else if (path.StartsWith("/twitter/1.1/")) reply = Twitter(path.Substring(13).TrimStart('/'), context.Request, form);
                    else if (path.StartsWith("/twitter/pictures/")) reply = Picture(48, 48, path);
                    else if (path.StartsWith("/graph/")) reply = Graph(path.Substring(7).Trim('/'), context.Request);
                    else if (path.StartsWith("/tracks/")) reply = FileReply(Path.Combine(content, "Tracks", Path.GetFileName(path)));
                    else if (path.StartsWith("/events/")) reply = EventFile(path.Substring(8));
                    else reply = Json(new Dictionary<string, object> { { "error", "Not found: " + path } }, 404);
                }
            } catch (Exception e) {
                // Covers failures outside TurboNet's own refusals, such as a body that is not a
                // JSON object or a missing file.
                reply = Json(new Dictionary<string, object> { { "error", e.ToString() } }, 500);
            }
            // Logs the path with the servlet outcome, or with the HTTP status for the other
            // routes.
            if (log != null) log.WriteLine(context.Request.Url.AbsolutePath + " " + (outcome ?? reply.status.ToString()));
            var response = context.Response;
            response.StatusCode = reply.status;
            response.ContentType = reply.type;
            // Content-Length is set before the body is written.
            response.ContentLength64 = reply.body.Length;
            response.OutputStream.Write(reply.body, 0, reply.body.Length);
            response.Close();
        }

        // ---- TurboNet ----

        Dictionary<string, object> TurboNet(string servlet, Dictionary<string, byte[]> form)
        {
            // Every request posts a form field "json" holding an envelope {userId, password,
            // data}. The credentials are optional. When a userId is given it must exist and its
            // password must match, and that user becomes `me`. A Refusal becomes an answer with
            // its code and errorMessage instead of an exception.
            try {
                byte[] json;
                if (!form.TryGetValue("json", out json)) throw new Refusal("WRONG_PARAMETERS", "Missing form field json");
                var envelope = (Dictionary<string, object>)Parse(Encoding.UTF8.GetString(json));
                // A missing or non-object "data" gives an empty dictionary, so servlets see every
                // field as null.
                var data = Get(envelope, "data") as Dictionary<string, object> ?? new Dictionary<string, object>();
                UserRecord me = null;
                var userId = Str(envelope, "userId");
                if (userId != null) {
                    me = users.Find(u => u.userId == userId);
                    // A wrong password and an unknown userId are refused alike.
                    if (me == null || me.password != Str(envelope, "password")) throw new Refusal("INVALID_CREDENTIALS", "Wrong userId or password");
                }
                var answer = Servlet(servlet, data, me, form);
                answer["result"] = "SUCCESS";
                return answer;
            } catch (Refusal r) {
                return new Dictionary<string, object> { { "result", r.status }, { "errorMessage", r.Message } };
            }
        }

        /// <summary>
        /// Servlets that need a login call this before touching `me`. Several call it once and then
        /// use `me` directly, relying on the throw having happened.
        /// </summary>
        static UserRecord Need(UserRecord me)
        {
            if (me == null) throw new Refusal("INVALID_CREDENTIALS", "This request needs a logged in user");
            return me;
        }

        /// <summary>
        /// Named servlets are handled in the switch. Names it doesn't match fall through to the two
        /// "upload/&lt;token&gt;" checks after it, and then to the refusal.
        /// </summary>
        Dictionary<string, object> Servlet(string servlet, Dictionary<string, object> data, UserRecord me, Dictionary<string, byte[]> form)
        {
            var answer = new Dictionary<string, object>();
            // Read once for the servlets that work on a single board.
            var boardId = Str(data, "boardId");
            switch (servlet) {
            case "login/googleplay":
            case "login/gamecenter": {
                var playerId = Required(data, "playerId");
                // Substring(6) drops "login/", giving the provider name. The player's name is
                // passed both as display name and as wanted username.
                var user = Login(servlet.Substring(6), playerId, Str(data, "name"), Str(data, "name"));
                return LoginAnswer(user);
            }
            case "login/twitter": {
                var twitterId = Required(data, "twitterId");
                // The token must be exactly "tw-" followed by twitterId; CheckToken refuses
                // anything else, null included.
                CheckToken(Str(data, "accessToken"), "tw-", twitterId);
                // TwitterHandle gives a known user's stored handle, or "tw<id>" for a new one,
                // which then becomes both name and wanted username.
                var user = Login("twitter", twitterId, TwitterHandle(twitterId), TwitterHandle(twitterId));
                user.twitterHandle = TwitterHandle(twitterId);
                return LoginAnswer(user);
            }
            case "login/facebook": {
                var facebookId = Required(data, "facebookId");
                CheckToken(Str(data, "accessToken"), "fb-", facebookId);
                // No wanted username is passed, so a Facebook-created user starts without a
                // username.
                return LoginAnswer(Login("facebook", facebookId, FacebookName(facebookId), null));
            }
            case "login/attach/facebook":
                CheckToken(Str(data, "accessToken"), "fb-", Required(data, "facebookId"));
                // Required has already refused a missing facebookId, so the Str calls read the
                // same checked value.
                Attach(Need(me), "facebook", Str(data, "facebookId"), data);
                answer["facebookId"] = Str(data, "facebookId");
                return answer;
            case "login/attach/twitter":
                CheckToken(Str(data, "accessToken"), "tw-", Required(data, "twitterId"));
                Attach(Need(me), "twitter", Str(data, "twitterId"), data);
                me.twitterHandle = TwitterHandle(Str(data, "twitterId"));
                answer["twitterId"] = Str(data, "twitterId");
                answer["twitterHandle"] = me.twitterHandle;
                return answer;
            case "login/attach/gamecenter":
            case "login/attach/googleplay":
                // Substring(13) drops "login/attach/", giving "gamecenter" or "googleplay".
                Attach(Need(me), servlet.Substring(13), Required(data, "playerId"), data);
                // The provider name is kept only when the user has no name yet.
                if (me.name == null && !string.IsNullOrWhiteSpace(Str(data, "name"))) me.name = Str(data, "name");
                answer["playerId"] = Str(data, "playerId");
                return answer;
            // A name counts as available when nobody owns it or the caller owns it, compared
            // case-insensitively. A suggestion is made only when "suggest" is true: the name
            // itself when free, otherwise FreeVariant's numbered form.
            case "isusernameavailable": {
                var username = ValidUsername(Str(data, "username"));
                var available = Owner(username) == null || Owner(username) == me;
                answer["available"] = available;
                answer["suggestion"] = Get(data, "suggest") is true ? (available ? username : FreeVariant(username)) : null;
                return answer;
            }
            case "updateuser": {
                // The format is checked before the login, so a malformed name is refused as
                // WRONG_PARAMETERS even without credentials.
                var username = ValidUsername(Str(data, "username"));
                var owner = Owner(username);
                if (owner != null && owner != Need(me)) throw new Refusal("BELONGS_TO_OTHER_USER", "The username " + username + " is taken");
                Need(me).username = username;
                return answer;
            }
            case "getuser": {
                // Looks the user up by userId first and falls back to a case-insensitive username
                // match.
                var user = users.Find(u => u.userId == Str(data, "userId")) ?? Owner(Str(data, "username"));
                if (user == null) throw new Refusal("FAILED", "Unknown user");
                answer["userId"] = user.userId;
                answer["username"] = user.username;
                answer["facebookId"] = user.Id("facebook");
                answer["twitterId"] = user.Id("twitter");
                return answer;
            }
            // String values are stored as they are, and other JSON values as their serialised
            // text: 5 becomes "5", and {"a":1} becomes "{\"a\":1}". Each written key is made
            // public only when isPublic[key] is true and is made private again otherwise.
            case "setuserdata": {
                var isPublic = Get(data, "isPublic") as Dictionary<string, object> ?? new Dictionary<string, object>();
                foreach (var entry in Get(data, "data") as Dictionary<string, object> ?? new Dictionary<string, object>()) {
                    Need(me).data[entry.Key] = entry.Value as string ?? JsonSerializer.Serialize(entry.Value, jsonOptions);
                    if (Get(isPublic, entry.Key) is true) me.publicKeys.Add(entry.Key);
                    else me.publicKeys.Remove(entry.Key);
                }
                return answer;
            }
            case "savepremiumpurchase": {
                // Premium jam rounds: a store receipt can't be checked (no store here), a gift code only if the server issued it.
                var user = Need(me);
                // Any receipt is refused, so premium rounds come only from gift codes.
                if (Get(data, "receipt") != null) throw new Refusal("FAILED", "The store could not verify the receipt");
                int rounds;
                var code = Str(data, "giftCode");
                // usedGiftCodes.Add returns false on a repeat, so each user can redeem a code
                // once, while different users can each redeem the same code.
                if (code == null || !premiumGiftCodes.TryGetValue(code, out rounds) || !usedGiftCodes.Add(user.userId + "\n" + code)) throw new Refusal("FAILED", "Unknown gift code");
                // Adds to what is left. For example, 3 rounds left plus a code worth 5 gives 8.
                premiumRounds[user.userId] = premiumRounds.GetValueOrDefault(user.userId) + rounds;
                answer["premiumRoundsLeft"] = premiumRounds[user.userId];
                return answer;
            }
            case "notifypoweruser": {
                // The email to the game's team about a Twitter power user: kept as sent, once per Twitter account.
                var twitterId = Str(data, "twitterId");
                if (twitterId == null) throw new Refusal("WRONG_PARAMETERS", "Missing twitterId");
                // Stored as e.g. "handle (1200 followers)". A later call for the same twitterId
                // overwrites the entry.
                powerUsers[twitterId] = Str(data, "twitterHandle") + " (" + Get(data, "numFollowers") + " followers)";
                return answer;
            }
            case "getuserdata": {
                // Without a userId it reads the caller's own data. The owner sees every stored
                // key, others only public ones, and keys that are missing or hidden are left out
                // of the answer.
                var user = Str(data, "userId") == null ? Need(me) : users.Find(u => u.userId == Str(data, "userId"));
                if (user == null) throw new Refusal("FAILED", "Unknown user " + Str(data, "userId"));
                var found = new Dictionary<string, object>();
                foreach (var key in Strings(data, "keys")) {
                    if (user.data.ContainsKey(key) && (user == me || user.publicKeys.Contains(key))) found[key] = user.data[key];
                }
                answer["data"] = found;
                return answer;
            }
            case "setfollowing": {
                // Uses userIds when given, otherwise maps the Facebook and Twitter ids to users.
                // Unknown ids and the caller are dropped, and Distinct processes a user named
                // twice once. following keeps its order and never holds duplicates.
                IEnumerable<UserRecord> targets = Get(data, "userIds") != null
                    ? Strings(data, "userIds").Select(id => users.Find(u => u.userId == id))
                    : Strings(data, "facebookIds").Select(id => ByProvider("facebook", id))
                        .Concat(Strings(data, "twitterIds").Select(id => ByProvider("twitter", id)));
                var processed = new List<object>();
                foreach (var user in targets.Where(u => u != null && u != Need(me)).Distinct()) {
                    if (!me.following.Contains(user.userId)) me.following.Add(user.userId);
                    processed.Add(new Dictionary<string, object> {
                        { "userId", user.userId }, { "facebookId", user.Id("facebook") },
                        { "twitterId", user.Id("twitter") }, { "gameCenterId", user.Id("gamecenter") } });
                }
                answer["processedUsers"] = processed;
                return answer;
            }
            case "isfollowing":
                // Distinct is needed because ToDictionary throws on duplicate keys.
                answer["isFollowing"] = Strings(data, "userIds").Distinct().ToDictionary(id => id, id => (object)Need(me).following.Contains(id));
                return answer;
            case "setunfollowed":
                Need(me).following.Remove(Str(data, "userId"));
                return answer;
            case "getfollowing": {
                // The cursor is an offset. pageSize must be a JSON integer, otherwise 50 is used.
                // For 120 followed users, offset 0 returns 50 with nextPageCursor "50", and offset
                // 100 returns 20 with no cursor, since 150 ≥ 120.
                int offset = Cursor(data, "cursor"), size = (int)(Get(data, "pageSize") as long? ?? PageSize);
                var followed = Need(me).following.Select(id => users.Find(u => u.userId == id)).ToList();
                answer["followedUsers"] = followed.Skip(offset).Take(size).Select(u => (object)FollowedUser(u)).ToList();
                if (offset + size < followed.Count) answer["nextPageCursor"] = (offset + size).ToString();
                return answer;
            }
            case "sethighscore":
                return SetHighscore(Need(me), data);
            case "getbestscoreglobal": {
                // Ranked sorts lowest first, so its first entry is the board's best.
                var best = Ranked(boardId).FirstOrDefault();
                if (best == null) throw new Refusal("FAILED", "No highscores on board " + boardId);
                return BestScore(boardId, best);
            }
            case "getbestscores":
            case "getboardleaders":
                // Boards without scores are skipped rather than refused, unlike
                // getbestscoreglobal. Both servlets build the same records and differ only in the
                // answer's key.
                answer[servlet == "getbestscores" ? "bestScores" : "leaders"] = Strings(data, "boardIds").Where(b => Ranked(b).Any()).Select(b => (object)BestScore(b, Ranked(b)[0])).ToList();
                return answer;
            case "gethighscores": {
                // Reads another user's scores when a userId is given, otherwise the caller's.
                // Boards where that user has no score are left out, and attempts is 0 when none
                // were counted.
                var user = Str(data, "userId") ?? Need(me).userId;
                answer["highscores"] = Strings(data, "boardIds").Where(b => boards.ContainsKey(b) && boards[b].ContainsKey(user)).Select(b => (object)new Dictionary<string, object> {
                    { "boardId", b }, { "score", boards[b][user].score }, { "secondaryScore", boards[b][user].secondaryScore },
                    { "attempts", attempts.GetValueOrDefault(b + "\n" + user) } }).ToList();
                return answer;
            }
            case "getboardranks": {
                var mine = Need(me).userId;
                // rank here is 0-based, unlike Highscore's 1-based one, and null when the caller
                // has no score on the board. numberOfScores is the board's entry count.
                answer["ranks"] = Strings(data, "boardIds").Select(b => (object)new Dictionary<string, object> { { "boardId", b },
                    { "rank", Ranked(b).FindIndex(s => s.userId == mine) is var place && place >= 0 ? (long?)place : null }, { "numberOfScores", (long)Ranked(b).Count } }).ToList();
                return answer;
            }
            case "getreplay": {
                // A challenge's id names the board of its current round's runs.
                var round = challenges.Find(c => c.id == boardId && me != null && (c.challengerId == me.userId || c.opponentId == me.userId));
                if (round != null && round.runs.ContainsKey(Str(data, "userId") ?? "")) {
                    answer["replay"] = Convert.ToBase64String(round.runs[Str(data, "userId")]);
                    return answer;
                }
                ScoreRecord score = null;
                // Blobless scores and scores whose upload never arrived have a null blob and are
                // refused here.
                if (boardId == null || !boards.ContainsKey(boardId) || !boards[boardId].TryGetValue(Str(data, "userId") ?? "", out score) || score.blob == null)
                    throw new Refusal("FAILED", "No replay of " + Str(data, "userId") + " on board " + boardId);
                answer["replay"] = Convert.ToBase64String(score.blob);
                return answer;
            }
            case "registereventemail":
                // subscribeToSponsor is set only by a literal JSON true; any other value clears
                // it.
                Need(me).eventEmail = Required(data, "email");
                me.subscribeToSponsor = Get(data, "subscribeToSponsor") is true;
                return answer;
            case "getjamround":
                // JamRound also records the caller's first jam round, which Division needs.
                answer["round"] = JamRound(Need(me), Str(data, "roundId"));
                return answer;
            case "getevent":
                answer["event"] = JamEvent(Str(data, "eventId"));
                return answer;
            case "getfriendleaderboard": {
                // Friends are users matching any of the four provider id lists. The caller is
                // included only when their own id is listed, unlike getfollowingleaderboard, which
                // always adds them.
                var friends = users.Where(u => Strings(data, "facebookIds").Contains(u.Id("facebook")) || Strings(data, "twitterIds").Contains(u.Id("twitter"))
                    || Strings(data, "gameCenterIds").Contains(u.Id("gamecenter")) || Strings(data, "googlePlayIds").Contains(u.Id("googleplay")));
                answer["highscores"] = Highscores(boardId, friends.Select(u => u.userId));
                return answer;
            }
            case "getfollowingleaderboard":
                answer["highscores"] = Highscores(boardId, Need(me).following.Concat(new[] { me.userId }));
                return answer;
            case "getleaderboard": {
                // The page size is fixed at PageSize, and the next page's key here is "cursor",
                // where getfollowing uses "nextPageCursor".
                int offset = Cursor(data, "cursor");
                var ranked = Ranked(boardId);
                answer["highscores"] = ranked.Skip(offset).Take(PageSize).Select(s => (object)Highscore(boardId, s)).ToList();
                if (offset + PageSize < ranked.Count) answer["cursor"] = (offset + PageSize).ToString();
                return answer;
            }
            // Answers up to `limit` players ranked just ahead of the caller (1 by default). For 10
            // scores with the caller at index 6 and limit 2, first is 4 and indices 4 and 5 are
            // returned. A caller without a score counts as last, so the board's last `limit`
            // players are returned.
            case "getrivals": {
                var ranked = Ranked(boardId);
                var mine = ranked.FindIndex(s => s.userId == Need(me).userId);
                if (mine < 0) mine = ranked.Count;
                var first = Math.Max(0, mine - (int)(Get(data, "limit") as long? ?? 1));
                answer["rivals"] = ranked.Skip(first).Take(mine - first).Select(s => (object)Highscore(boardId, s)).ToList();
                return answer;
            }
            case "getchallenges":
                // modificationDate is 0 until one of the user's challenges is touched.
                answer["challenges"] = challenges.Where(c => c.challengerId == Need(me).userId || c.opponentId == me.userId).Select(c => (object)Challenge(c, me.userId)).ToList();
                answer["modificationDate"] = challengesModified.GetValueOrDefault(me.userId);
                return answer;
            case "createchallenge": {
                var opponent = users.Find(u => u.userId == Str(data, "opponentUserId"));
                if (opponent == null || opponent == Need(me)) throw new Refusal("WRONG_PARAMETERS", "Unknown opponent " + Str(data, "opponentUserId"));
                // The seed goes to both players in Challenge, so each round of a challenge is
                // raced on the same seed.
                var challenge = new ChallengeRecord { id = NewId(), challengerId = me.userId, opponentId = opponent.userId, seed = random.Next() };
                challenges.Add(challenge);
                TouchChallenge(challenge);
                answer["challengeId"] = challenge.id;
                return answer;
            }
            case "playchallenge": {
                // The faster of the round's two times wins it (a tie the second race's, as its result screen says); the winner gets a reward, and a new round starts on another track.
                // The first race of a round uploads its run for the opponent to race against.
                var challenge = FindChallenge(data, Need(me));
                // Only one race per user per round. A second one is refused until the opponent has
                // raced and the round has been settled.
                if (challenge.times.ContainsKey(me.userId)) throw new Refusal("FAILED", "Waiting for the opponent's race");
                if (me.userId == challenge.opponentId) challenge.accepted = true;
                challenge.times[me.userId] = (float)Convert.ToDouble(Get(data, "time") ?? throw new Refusal("WRONG_PARAMETERS", "Missing time"));
                if (challenge.times.Count == 2) {
                    // The lower time wins. On a tie, ThenBy sorts the current racer's key (false)
                    // before the other (true), so the second race wins. For example, challenger
                    // 41.2 against opponent 40.9 gives the opponent the round, and their win count
                    // goes from 0 to 1.
                    var winner = challenge.times.OrderBy(t => t.Value).ThenBy(t => t.Key != me.userId).First().Key;
                    challenge.wins[winner] = challenge.wins.GetValueOrDefault(winner) + 1;
                    // A new reward id replaces one the winner has not collected yet.
                    challenge.rewards[winner] = NewId();
                    // Clearing times and runs and drawing a new seed starts the next round.
                    challenge.times.Clear();
                    challenge.runs.Clear();
                    challenge.seed = random.Next();
                } else {
                    // The first race of a round gets a one-shot upload token for its run, which
                    // the fall-through code below consumes.
                    var token = NewId();
                    runUploads[token] = challenge;
                    answer["uploadUrl"] = "upload/" + token;
                }
                TouchChallenge(challenge);
                return answer;
            }
            case "collectchallengereward": {
                var challenge = FindChallenge(data, Need(me));
                // The reward id sent must equal the one held for the caller; collecting removes
                // it, so each reward is collected once.
                if (challenge.rewards.GetValueOrDefault(me.userId) != Str(data, "rewardId")) throw new Refusal("FAILED", "No such reward " + Str(data, "rewardId"));
                challenge.rewards.Remove(me.userId);
                TouchChallenge(challenge);
                return answer;
            }
            case "gettrackdescriptions":
                // The file names are passed through Content, which keeps only their last path
                // segment.
                return TrackDescriptions(Required(data, "division"));
            case "gettrack":
                return TrackData(Required(data, "filename"));
            case "deletechallenge": {
                var challenge = FindChallenge(data, Need(me));
                challenges.Remove(challenge);
                // Touching the challenge after removing it updates both users' modification dates,
                // so both see it gone.
                TouchChallenge(challenge);
                return answer;
            }
            }
            // A run-upload token is spent as soon as it is used, even when the blob is missing.
            // The run is kept only while the uploader's time is still in the current round; once
            // the opponent has raced, the round is settled and the run is dropped.
            if (servlet.StartsWith("upload/") && runUploads.ContainsKey(servlet.Substring(7))) {
                var challenge = runUploads[servlet.Substring(7)];
                runUploads.Remove(servlet.Substring(7));
                byte[] run;
                if (!form.TryGetValue("blob", out run)) throw new Refusal("WRONG_PARAMETERS", "Missing form field blob");
                if (challenge.times.ContainsKey(Need(me).userId)) challenge.runs[me.userId] = run; // the round is still on
                return answer;
            }
            if (servlet.StartsWith("upload/")) {
                KeyValuePair<string, ScoreRecord[]> upload;
                // Only the user who posted the score may upload its blob. The token is removed
                // only once a blob is present.
                if (!uploads.TryGetValue(servlet.Substring(7), out upload) || upload.Value[0].userId != Need(me).userId) throw new Refusal("FAILED", "Unknown upload " + servlet);
                byte[] blob;
                if (!form.TryGetValue("blob", out blob)) throw new Refusal("WRONG_PARAMETERS", "Missing form field blob");
                uploads.Remove(servlet.Substring(7));
                upload.Value[0].blob = blob;
                // The blob is attached first, so every board records the same score with its
                // replay.
                foreach (var board in upload.Key.Split('\n')) Record(board, upload.Value[0]);
                return answer;
            }
            throw new Refusal("FAILED", "Unknown servlet " + servlet);
        }

        // ---- Jam ----

        const int JamLevels = 3, DivisionSize = 10, LowestDivision = 10;
        /// <summary>
        /// Jam settings: three levels a round, ten players a division, and division 10 for players
        /// without a ranked round. Scores are in milliseconds, so 600000 is ten minutes.
        /// </summary>
        const long MissingLevelScore = 600000; // a level not raced counts 10 minutes in a round's total
        /// <summary>
        /// Set at the user's first getjamround and never changed. Division looks back no further
        /// than this round.
        /// </summary>
        readonly Dictionary<string, long> firstJamRounds = new Dictionary<string, long>(); // userId -> the round of their first jam
        static readonly string content = Path.Combine(AppContext.BaseDirectory, "StreamingAssets");
        /// <summary>
        /// Loaded once, on first use, and kept for the run.
        /// </summary>
        List<Dictionary<string, object>> installedTracks;

        long RoundNumber(DateTime time)
        {
            // Whole rounds elapsed plus one. With week-long rounds, 10 days after jamStart gives
            // 10 / 7 ≈ 1.43, truncated to 1, so round 2; jamStart itself is round 1.
            return (long)((time - jamStart) / jamRoundLength) + 1;
        }

        // The round (the current one when roundId is null) as the user sees it: their scores, premium rounds and division.
        Dictionary<string, object> JamRound(UserRecord me, string roundId)
        {
            // For "round-5", n becomes 5. The id must have that prefix and a number from 1 up to
            // the current round.
            long current = RoundNumber(DateTime.UtcNow), n = current;
            if (roundId != null && (!roundId.StartsWith("round-") || !long.TryParse(roundId.Substring(6), out n) || n < 1 || n > current))
                throw new Refusal("FAILED", "Unknown jam round " + roundId);
            // TryAdd keeps the first round ever recorded, so later calls leave it alone.
            firstJamRounds.TryAdd(me.userId, current);
            var start = jamStart + jamRoundLength * (n - 1);
            // Each level gets the id "n-filename" and the board "jam-n-filename", a download URL
            // on this server's /tracks/ route, and the caller's best on that board, 0 when not
            // raced.
            var levels = JamTracks(n).Select((track, k) => (object)new Dictionary<string, object> {
                { "index", (long)k }, { "id", n + "-" + track["filename"] }, { "name", track["name"] }, { "gameMode", "RACE" },
                { "laps", Get(track, "laps") }, { "environment", Get(track, "environment") }, { "boardId", LevelBoard(n, track) },
                { "trackUrl", "http://127.0.0.1:" + port + "/tracks/" + track["filename"] + ".zip" },
                { "score", Best(LevelBoard(n, track), me.userId)?.score ?? 0 } }).ToList();
            // Start and end are Unix milliseconds of round n's window. Only the current round
            // names the jam event.
            return new Dictionary<string, object> {
                { "id", "round-" + n }, { "boardId", "jam-" + n }, { "roundNumber", n },
                { "startTime", new DateTimeOffset(start).ToUnixTimeMilliseconds() }, { "endTime", new DateTimeOffset(start + jamRoundLength).ToUnixTimeMilliseconds() },
                { "eventId", n == current ? Get(JamEvent(null) ?? new Dictionary<string, object>(), "id") : null },
                { "previousRoundId", n > 1 ? "round-" + (n - 1) : null }, { "premiumRoundsLeft", premiumRounds.GetValueOrDefault(me.userId) },
                { "division", (long)Division(me, n) }, { "levels", levels } };
        }

        // New players start in the lowest division; then their rank on the latest round they raced puts ten players a division.
        int Division(UserRecord me, long n)
        {
            // Walks back from the previous round to the user's first one, using the first round in
            // which the user has a total. Places 0 to 9 give division 1, and place 23 gives
            // division 3. It needs firstJamRounds to hold the user, which JamRound ensures first.
            for (n--; n >= firstJamRounds[me.userId]; n--) {
                var place = Ranked("jam-" + n).FindIndex(s => s.userId == me.userId);
                if (place >= 0) return place / DivisionSize + 1;
            }
            return LowestDivision;
        }

        // The round's levels: the installed (not bonus) tracks of the game's divisions (their zips in Tracks/), the next three each round.
        IEnumerable<Dictionary<string, object>> JamTracks(long n)
        {
            if (installedTracks == null) {
                installedTracks = new List<Dictionary<string, object>>();
                // divisions.json lists division names, and each division's file has a "tracks"
                // object keyed by file name. Bonus tracks and tracks whose zip is missing from
                // Tracks/ are skipped.
                var divisions = (Dictionary<string, object>)Parse(File.ReadAllText(Path.Combine(content, "Divisions", "divisions.json")));
                foreach (var division in Strings(divisions, "divisions")) {
                    var tracks = (Dictionary<string, object>)Get((Dictionary<string, object>)Parse(File.ReadAllText(Path.Combine(content, "Divisions", division + ".json"))), "tracks");
                    foreach (var track in tracks.Where(t => !(Get((Dictionary<string, object>)t.Value, "bonus") is true) && File.Exists(Path.Combine(content, "Tracks", t.Key + ".zip")))) {
                        var description = new Dictionary<string, object>((Dictionary<string, object>)track.Value);
                        description["filename"] = track.Key;
                        installedTracks.Add(description);
                    }
                }
            }
            // Round n takes three consecutive tracks, wrapping around the list. With 7 installed
            // tracks, round 3 takes (6+0)%7 = 6, 7%7 = 0 and 8%7 = 1. With no installed tracks a
            // round has no levels.
            return Enumerable.Range(0, installedTracks.Count == 0 ? 0 : JamLevels).Select(k => installedTracks[(int)(((n - 1) * JamLevels + k) % installedTracks.Count)]);
        }

        ScoreRecord Best(string boardId, string userId)
        {
            // Null when the board or the user's entry is missing.
            return boards.ContainsKey(boardId) ? boards[boardId].GetValueOrDefault(userId) : null;
        }

        static string LevelBoard(long n, Dictionary<string, object> track)
        {
            // For example "jam-4-canyon". Record recognises this shape to rebuild round totals.
            return "jam-" + n + "-" + track["filename"];
        }

        // A round's boards ("jam-N" and its division, nation and region boards) hold each player's total of the round's
        // levels on the same scope, a level not raced counting MissingLevelScore; a level's new score makes it again.
        void RecordRoundTotal(long n, string scope, string userId)
        {
            // scope is the board suffix from "|" on, or empty. For example, level bests of 45000
            // and 52000 with one level not raced give 45000 + 600000 + 52000 = 697000. Because
            // Record only ever replaces a level score with a better one, the total only falls, so
            // it can simply be overwritten.
            var total = JamTracks(n).Sum(track => Best(LevelBoard(n, track) + scope, userId)?.score ?? MissingLevelScore);
            if (!boards.ContainsKey("jam-" + n + scope)) boards["jam-" + n + scope] = new Dictionary<string, ScoreRecord>();
            boards["jam-" + n + scope][userId] = new ScoreRecord { userId = userId, score = total };
        }

        Dictionary<string, object> JamEvent(string eventId)
        {
            // The event file is read again on each call, so edits apply without a restart. The
            // answer is null when JAM_EVENT is unset or the asked id differs.
            if (jamEvent == null) return null;
            var evnt = (Dictionary<string, object>)Parse(File.ReadAllText(jamEvent));
            var id = Required(evnt, "id");
            if (eventId != null && eventId != id) return null;
            var files = Get(evnt, "files") as Dictionary<string, object> ?? new Dictionary<string, object>();
            // Each file name becomes a URL under /events/<id>/<name> on this server, which
            // EventFile answers.
            return new Dictionary<string, object> { { "id", id }, { "texts", Get(evnt, "texts") ?? new Dictionary<string, object>() },
                { "files", files.ToDictionary(f => f.Key, f => (object)("http://127.0.0.1:" + port + "/events/" + id + "/" + f.Key)) } };
        }

        Reply EventFile(string path)
        {
            // The path is "<id>/<name>". The id must be the current event's, and the name must be
            // listed in its "files".
            var evnt = jamEvent == null ? null : (Dictionary<string, object>)Parse(File.ReadAllText(jamEvent));
            var files = evnt == null || Str(evnt, "id") != path.Split('/')[0] ? null : Get(evnt, "files") as Dictionary<string, object>;
            var name = path.Substring(path.IndexOf('/') + 1);
            if (files == null || !files.ContainsKey(name)) return Json(new Dictionary<string, object> { { "error", "Not found: " + path } }, 404);
            // The listed file is resolved relative to the folder of the event file.
            return FileReply(Path.Combine(Path.GetDirectoryName(Path.GetFullPath(jamEvent)), (string)files[name]));
        }

        static Reply FileReply(string path)
        {
            // A missing file gives a JSON 404 rather than a servlet refusal.
            if (!File.Exists(path)) return Json(new Dictionary<string, object> { { "error", "Not found: " + Path.GetFileName(path) } }, 404);
            return new Reply { type = "application/octet-stream", body = File.ReadAllBytes(path) };
        }

        // ---- Downloadable tracks: the game's content, its division descriptions (Divisions/) and the track zips the
        // server hands out (ServerTracks/) ----

        static string Content(string folder, string file)
        {
            // GetFileName drops any directories, so only files directly in the given folder can be
            // read. A missing file becomes a FAILED refusal.
            string path = Path.Combine(AppContext.BaseDirectory, "StreamingAssets", folder, Path.GetFileName(file));
            if (!File.Exists(path)) throw new Refusal("FAILED", "No " + folder + " file " + file);
            return path;
        }

        static Dictionary<string, object> TrackDescriptions(string division)
        {
            // The description file is parsed, so the answer embeds it as a JSON object rather than
            // text.
            return new Dictionary<string, object> { { "description", Parse(File.ReadAllText(Content("Divisions", division + ".json"))) } };
        }

        static Dictionary<string, object> TrackData(string filename)
        {
            // Served from ServerTracks/, separately from the jam's Tracks/ zips, as base64 inside
            // the JSON answer.
            return new Dictionary<string, object> { { "track", Convert.ToBase64String(File.ReadAllBytes(Content("ServerTracks", filename + ".zip"))) } };
        }

        UserRecord Login(string provider, string id, string name, string wantedUsername)
        {
            // An account already linked to this provider id is reused. A new one gets a username
            // only when the wanted one is valid and unowned, and otherwise has none.
            var user = ByProvider(provider, id);
            if (user == null) {
                user = new UserRecord { userId = NewId(), password = NewId() };
                user.ids[provider] = id;
                var candidate = wantedUsername == null ? null : wantedUsername.Trim();
                if (IsValidUsername(candidate) && Owner(candidate) == null) user.username = candidate;
                users.Add(user);
            }
            // The name is refreshed at every login when the provider gives a non-blank one.
            if (!string.IsNullOrWhiteSpace(name)) user.name = name.Trim();
            return user;
        }

        Dictionary<string, object> LoginAnswer(UserRecord user)
        {
            // name falls back to username; the Facebook and Twitter fields appear only when those
            // accounts are attached.
            var answer = new Dictionary<string, object> {
                { "userId", user.userId }, { "password", user.password }, { "name", user.name ?? user.username }, { "username", user.username } };
            if (user.Id("facebook") != null) answer["facebookId"] = user.Id("facebook");
            if (user.Id("twitter") != null) {
                answer["twitterId"] = user.Id("twitter");
                answer["twitterHandle"] = user.twitterHandle;
            }
            return answer;
        }

        void Attach(UserRecord me, string provider, string id, Dictionary<string, object> data)
        {
            // Another user's link is refused unless takeOverAccountLogin is true, in which case it
            // is taken from them. The caller's earlier id for this provider is replaced.
            var other = ByProvider(provider, id);
            if (other != null && other != me) {
                if (!(Get(data, "takeOverAccountLogin") is true)) throw new Refusal("BELONGS_TO_OTHER_USER", "This " + provider + " account belongs to another user");
                other.ids.Remove(provider);
            }
            me.ids[provider] = id;
        }

        static void CheckToken(string token, string prefix, string id)
        {
            // Access tokens are just the prefix and account id, so any other token, null included,
            // is refused.
            if (token != prefix + id) throw new Refusal("INVALID_ACCESS_TOKEN", "The access token is not valid for " + id);
        }

        Dictionary<string, object> SetHighscore(UserRecord me, Dictionary<string, object> data)
        {
            // Strings accepts one board id as a string or several in a list.
            var boardIds = Strings(data, "boardId").ToList();
            // A missing score converts to 0. secondaryScore is kept only when it arrives as a JSON
            // integer. opponentId is the first playedUserId.
            var score = new ScoreRecord {
                userId = me.userId, score = Convert.ToInt64(Get(data, "score")), secondaryScore = Get(data, "secondaryScore") as long?,
                opponentId = Strings(data, "playedUserId").FirstOrDefault() };
            // Attempts are counted on every board before anything is recorded.
            foreach (var board in boardIds) attempts[board + "\n" + me.userId] = attempts.GetValueOrDefault(board + "\n" + me.userId) + 1;
            var answer = new Dictionary<string, object> { { "invalid", false } };
            // Blobless scores go onto the boards now. Otherwise the score waits for
            // "upload/<token>" and is recorded only when its blob arrives.
            if (Get(data, "blobless") is true) {
                foreach (var board in boardIds) Record(board, score);
            } else {
                var token = NewId();
                uploads[token] = new KeyValuePair<string, ScoreRecord[]>(string.Join("\n", boardIds), new[] { score });
                answer["uploadUrl"] = "upload/" + token;
            }
            return answer;
        }

        void Record(string boardId, ScoreRecord score)
        {
            // Round boards ("jam-5" or "jam-5|scope") are built from their levels and can't be
            // posted to directly. "jam-5-canyon" doesn't match, since a "-" follows the digits.
            if (Regex.IsMatch(boardId, "^jam-[0-9]+(\\|.*)?$")) return; // a round's total, made from its levels' scores
            if (!boards.ContainsKey(boardId)) boards[boardId] = new Dictionary<string, ScoreRecord>();
            ScoreRecord old;
            // The entry is replaced only by a strictly better score; an equal score keeps the
            // older entry.
            if (!boards[boardId].TryGetValue(score.userId, out old) || Compare(score, old) < 0) boards[boardId][score.userId] = score;
            // For "jam-5-canyon|scope", group 1 is "5" and group 2 is "|scope" (empty when there
            // is no "|"), so the matching round total is rebuilt.
            var level = Regex.Match(boardId, "^jam-([0-9]+)-[^|]*(\\|.*)?$");
            if (level.Success) RecordRoundTotal(long.Parse(level.Groups[1].Value), level.Groups[2].Value, score.userId);
        }

        static int Compare(ScoreRecord a, ScoreRecord b)
        {
            // Lower sorts first. On equal scores the secondary score decides, a missing one
            // counting as 0: 5000 with none ranks ahead of 5000 with 3.
            var result = a.score.CompareTo(b.score);
            return result != 0 ? result : (a.secondaryScore ?? 0).CompareTo(b.secondaryScore ?? 0);
        }

        List<ScoreRecord> Ranked(string boardId)
        {
            // A fresh sorted copy on each call. An unknown or null board gives an empty list.
            var list = boardId != null && boards.ContainsKey(boardId) ? boards[boardId].Values.ToList() : new List<ScoreRecord>();
            list.Sort(Compare);
            return list;
        }

        List<object> Highscores(string boardId, IEnumerable<string> userIds)
        {
            // Filters the full ranking without re-ranking, so each rank stays the player's place
            // on the whole board.
            var wanted = new HashSet<string>(userIds);
            return Ranked(boardId).Where(s => wanted.Contains(s.userId)).Select(s => (object)Highscore(boardId, s)).ToList();
        }

        Dictionary<string, object> Highscore(string boardId, ScoreRecord s)
        {
            // The score's user must exist. ScoreRecord doesn't override Equals, so IndexOf finds
            // this exact record in a fresh ranking and gives its 1-based place: the best score
            // gets rank 1.
            var user = users.Find(u => u.userId == s.userId);
            var record = new Dictionary<string, object> {
                { "userId", user.userId }, { "username", user.username }, { "name", user.name }, { "facebookId", user.Id("facebook") },
                { "twitterId", user.Id("twitter") }, { "twitterHandle", user.twitterHandle }, { "gameCenterId", user.Id("gamecenter") },
                { "googlePlayId", user.Id("googleplay") }, { "score", s.score }, { "rank", (long)Ranked(boardId).IndexOf(s) + 1 } };
            if (s.secondaryScore.HasValue) record["secondaryScore"] = s.secondaryScore.Value;
            return record;
        }

        Dictionary<string, object> BestScore(string boardId, ScoreRecord s)
        {
            var record = Highscore(boardId, s);
            record["board"] = boardId;
            // Adds what Highscore leaves out: the board id and the score's opponent.
            record["opponentId"] = s.opponentId;
            return record;
        }

        Dictionary<string, object> FollowedUser(UserRecord user)
        {
            // A level per ten boards raced; the progress towards the next one.
            var raced = boards.Values.Count(b => b.ContainsKey(user.userId));
            return new Dictionary<string, object> {
                { "userId", user.userId }, { "name", user.name }, { "username", user.username }, { "facebookId", user.Id("facebook") },
                { "twitterId", user.Id("twitter") }, { "twitterHandle", user.twitterHandle },
                { "level", (long)(raced / 10 + 1) }, { "experienceProgress", raced % 10 / 10.0 } };
        }

        ChallengeRecord FindChallenge(Dictionary<string, object> data, UserRecord me)
        {
            // The challenge must exist and the caller must be its challenger or its opponent.
            var challenge = challenges.Find(c => c.id == Str(data, "challengeId"));
            if (challenge == null) throw new Refusal("FAILED", "Unknown challenge " + Str(data, "challengeId"));
            if (challenge.challengerId != me.userId && challenge.opponentId != me.userId) throw new Refusal("BELONGS_TO_OTHER_USER", "Not your challenge");
            return challenge;
        }

        void TouchChallenge(ChallengeRecord challenge)
        {
            // Max keeps the stamp strictly increasing even within one millisecond, so a client
            // comparing modificationDate notices every change. Both players get the same stamp.
            lastModification = Math.Max(DateTimeOffset.UtcNow.ToUnixTimeMilliseconds(), lastModification + 1);
            challengesModified[challenge.challengerId] = challengesModified[challenge.opponentId] = lastModification;
        }

        // The challenge as the user sees it: Invited until the user accepts by racing, WaitingForOpponent after the user's race of the round.
        Dictionary<string, object> Challenge(ChallengeRecord c, string userId)
        {
            // The opponent sees "Invited" until they race once. Either player sees
            // "WaitingForOpponent" after their race of the round, and "Active" otherwise.
            var opponentId = userId == c.challengerId ? c.opponentId : c.challengerId;
            var status = !c.accepted && userId == c.opponentId ? "Invited" : c.times.ContainsKey(userId) ? "WaitingForOpponent" : "Active";
            return new Dictionary<string, object> {
                { "id", c.id }, { "status", status }, { "opponent", FollowedUser(users.Find(u => u.userId == opponentId)) },
                { "rewardId", c.rewards.GetValueOrDefault(userId) }, { "wins", c.wins.GetValueOrDefault(userId) },
                { "losses", c.wins.GetValueOrDefault(opponentId) }, { "seed", c.seed }, { "opponentRaced", c.runs.ContainsKey(opponentId) } };
        }

        UserRecord ByProvider(string provider, string id)
        {
            // A null id returns null at once, because Id gives null for users without that
            // provider and would otherwise match them.
            return id == null ? null : users.Find(u => u.Id(provider) == id);
        }

        UserRecord Owner(string username)
        {
            // Usernames are matched case-insensitively, so "Ace" and "ace" are the same name.
            return username == null ? null : users.Find(u => string.Equals(u.username, username, StringComparison.OrdinalIgnoreCase));
        }

        static bool IsValidUsername(string username)
        {
            // Lower-cased before matching, so upper-case letters are allowed. The result is 3 to
            // 15 characters of letters, digits, "_" and "-".
            return username != null && Regex.IsMatch(username.ToLowerInvariant(), "^[a-z0-9_-]{3,15}$");
        }

        static string ValidUsername(string username)
        {
            if (!IsValidUsername(username)) throw new Refusal("WRONG_PARAMETERS", "A username has 3 to 15 letters, digits, - or _");
            return username;
        }

        string FreeVariant(string username)
        {
            // Cut to 12 characters, so numbers up to three digits keep the result within 15. If
            // "speedracer" is taken, "speedracer2" is tried first, then "speedracer3", until one
            // is free.
            var stem = username.Length > 12 ? username.Substring(0, 12) : username;
            for (int i = 2; ; i++) {
                if (Owner(stem + i) == null) return stem + i;
            }
        }

        static string NewId()
        {
            // The first 16 hex digits of a new GUID.
            return Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        static int Cursor(Dictionary<string, object> data, string key)
        {
            int offset;
            // A JSON number or a numeric string both parse, while anything else starts from 0.
            return int.TryParse(Str(data, key), out offset) ? offset : 0;
        }

        // ---- Twitter REST and Facebook Graph ----

        string TwitterHandle(string twitterId)
        {
            var user = ByProvider("twitter", twitterId);
            // The stored handle, or "tw" plus the id for accounts without one, e.g. "tw42".
            return user != null && user.twitterHandle != null ? user.twitterHandle : "tw" + twitterId;
        }

        string FacebookName(string facebookId)
        {
            var user = ByProvider("facebook", facebookId);
            return user != null && user.name != null ? user.name : "Facebook user " + facebookId;
        }

        Dictionary<string, object> TwitterUser(string twitterId, string host)
        {
            long number;
            var user = ByProvider("twitter", twitterId);
            // The numeric id is given when the id parses as a number. followers_count counts the
            // follow lists that contain this account. The picture URL uses the request's own host,
            // so it works however the client reached the server.
            return new Dictionary<string, object> {
                { "id", long.TryParse(twitterId, out number) ? (object)number : twitterId }, { "id_str", twitterId },
                { "screen_name", TwitterHandle(twitterId) }, { "name", user != null && user.name != null ? user.name : TwitterHandle(twitterId) },
                { "followers_count", (long)twitterFollows.Count(f => f.Value.Contains(twitterId)) },
                { "profile_image_url", "http://" + host + "/twitter/pictures/" + twitterId + ".png" } };
        }

        // The accounts the user followed through the API (friendships/create).
        IEnumerable<string> TwitterFriends(string twitterId)
        {
            // Only follows made through friendships/create count; game-side follows are separate.
            return twitterFollows.GetValueOrDefault(twitterId, new List<string>());
        }

        Reply Twitter(string path, HttpListenerRequest request, Dictionary<string, byte[]> form)
        {
            var query = request.QueryString;
            // The token comes from the query's oauth_token or access_token, or from the
            // oauth_token of an OAuth Authorization header, URL-decoded. For `oauth_token="tw-42"`
            // the caller becomes "42".
            var auth = Regex.Match(request.Headers["Authorization"] ?? "", "oauth_token=\"([^\"]*)\"").Groups[1].Value;
            var token = query["oauth_token"] ?? query["access_token"] ?? (auth != "" ? Uri.UnescapeDataString(auth) : null);
            if (token == null || !token.StartsWith("tw-") || token.Length == 3) {
                return Json(TwitterError(89, "Invalid or expired token."), 401);
            }
            var me = token.Substring(3);
            var host = request.Url.Authority;
            switch (path) {
            case "account/verify_credentials.json":
                return Json(TwitterUser(me, host));
            case "users/show.json": {
                var id = query["user_id"];
                // Answers only the caller or a known Twitter-linked user.
                if (id != me && ByProvider("twitter", id) == null) return Json(TwitterError(50, "User not found."), 404);
                return Json(TwitterUser(id, host));
            }
            case "friends/list.json": {
                int offset;
                // The cursor is an offset; a bad or negative one starts at 0. "0" as next_cursor
                // means no more pages. For 45 friends and cursor 20, entries 20 to 39 come back
                // with next "40" and previous "0".
                int.TryParse(query["cursor"], out offset);
                if (offset < 0) offset = 0;
                var friends = TwitterFriends(query["user_id"] ?? me).ToList();
                var next = offset + TwitterPageSize < friends.Count ? (offset + TwitterPageSize).ToString() : "0";
                var previous = offset > 0 ? Math.Max(0, offset - TwitterPageSize).ToString() : "0";
                return Json(new Dictionary<string, object> {
                    { "users", friends.Skip(offset).Take(TwitterPageSize).Select(id => (object)TwitterUser(id, host)).ToList() },
                    { "next_cursor", long.Parse(next) }, { "next_cursor_str", next },
                    { "previous_cursor", long.Parse(previous) }, { "previous_cursor_str", previous } });
            }
            case "statuses/update.json": {
                byte[] status;
                // Needs a non-empty status field in the posted form.
                if (!form.TryGetValue("status", out status) || status.Length == 0) return Json(TwitterError(170, "Missing required parameter: status."), 400);
                var id = (++lastTweetId).ToString();
                var tweet = new Dictionary<string, object> { { "id", lastTweetId }, { "id_str", id }, { "text", Encoding.UTF8.GetString(status) }, { "user", TwitterUser(me, host) } };
                if (!tweets.ContainsKey(me)) tweets[me] = new List<object>();
                tweets[me].Add(tweet);
                return Json(tweet);
            }
            case "friendships/create.json": {
                byte[] name;
                // The screen name is matched case-insensitively against the handles of users with
                // a Twitter account. Following oneself answers the user but adds nothing, and a
                // repeat follow is not listed twice.
                var followed = form.TryGetValue("screen_name", out name) ? users.Select(u => u.Id("twitter"))
                    .FirstOrDefault(id => id != null && TwitterHandle(id).Equals(Encoding.UTF8.GetString(name), StringComparison.OrdinalIgnoreCase)) : null;
                if (followed == null) return Json(TwitterError(108, "Cannot find specified user."), 404);
                if (!twitterFollows.ContainsKey(me)) twitterFollows[me] = new List<string>();
                if (followed != me && !twitterFollows[me].Contains(followed)) twitterFollows[me].Add(followed);
                return Json(TwitterUser(followed, host));
            }
            }
            // Any other path gets Twitter's not-found error.
            return Json(TwitterError(34, "Sorry, that page does not exist."), 404);
        }

        static Dictionary<string, object> TwitterError(long code, string message)
        {
            return new Dictionary<string, object> { { "errors", new List<object> { new Dictionary<string, object> { { "code", code }, { "message", message } } } } };
        }

        Reply Graph(string path, HttpListenerRequest request)
        {
            // Pictures need no token, only a known Facebook id. Width and height default to 50 and
            // are clamped by Picture.
            if (path.EndsWith("/picture")) {
                var id = path.Substring(0, path.Length - 8);
                if (ByProvider("facebook", id) == null) return GraphError("GraphMethodException", "Unknown user " + id, 404);
                int width, height;
                return Picture(int.TryParse(request.QueryString["width"], out width) ? width : 50, int.TryParse(request.QueryString["height"], out height) ? height : 50, id);
            }
            var token = request.QueryString["access_token"];
            // Tokens are "fb-<facebookId>" and name the caller.
            if (token == null || !token.StartsWith("fb-") || token.Length == 3) return GraphError("OAuthException", "Invalid OAuth access token.", 400);
            var me = token.Substring(3);
            switch (path) {
            case "me":
                return Json(new Dictionary<string, object> { { "id", me }, { "name", FacebookName(me) } });
            case "app":
                return Json(new Dictionary<string, object> { { "id", facebookAppId } });
            case "me/friends":
                // Every other user with a Facebook account is listed as a friend who has the game
                // installed.
                return Json(new Dictionary<string, object> { { "data", users.Select(u => u.Id("facebook")).Where(id => id != null && id != me)
                    .Select(id => (object)new Dictionary<string, object> { { "id", id }, { "name", FacebookName(id) }, { "installed", true } }).ToList() } });
            }
            return GraphError("GraphMethodException", "Unsupported get request: " + path, 400);
        }

        static Reply GraphError(string type, string message, int status)
        {
            return Json(new Dictionary<string, object> { { "error", new Dictionary<string, object> { { "type", type }, { "message", message } } } }, status);
        }

        // ---- HTTP helpers ----

        static Reply Json(Dictionary<string, object> answer, int status = 200)
        {
            // Nested values are written by their runtime type, so the lists and dictionaries built
            // by servlets serialise as JSON arrays and objects.
            return new Reply { status = status, body = JsonSerializer.SerializeToUtf8Bytes(answer, jsonOptions) };
        }

        /// <summary>A plain PNG of one colour taken from the picture's name.</summary>
        static Reply Picture(int width, int height, string name)
        {
            width = Math.Clamp(width, 1, 512);
            height = Math.Clamp(height, 1, 512);
            // A 31-multiplier hash of the name that wraps around in a uint. Its low three bytes
            // become the red, green and blue of every pixel, so the same name always gives the
            // same colour.
            uint hash = 17;
            foreach (var c in name) hash = hash * 31 + c;
            var pixels = new MemoryStream();
            // leaveOpen keeps `pixels` usable after the zlib stream is disposed, which flushes the
            // compressed data.
            using (var zlib = new ZLibStream(pixels, CompressionLevel.Optimal, true)) {
                // Each scanline starts with a filter-type byte. The array starts zeroed, so that
                // byte is 0, meaning no filter.
                var row = new byte[1 + width * 3];
                for (int x = 0; x < width; x++) {
                    row[1 + x * 3] = (byte)hash;
                    row[2 + x * 3] = (byte)(hash >> 8);
                    row[3 + x * 3] = (byte)(hash >> 16);
                }
                for (int y = 0; y < height; y++) zlib.Write(row, 0, row.Length);
            }
            var png = new MemoryStream();
            png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 }, 0, 8);
            // The header's remaining bytes stay 0, selecting the standard compression, filtering
            // and no interlacing.
            var header = new byte[13];
            BigEndian(header, 0, (uint)width);
            BigEndian(header, 4, (uint)height);
            header[8] = 8; // bit depth; colour type 2 (RGB)
            header[9] = 2;
            Chunk(png, "IHDR", header);
            Chunk(png, "IDAT", pixels.ToArray());
            Chunk(png, "IEND", new byte[0]);
            return new Reply { type = "image/png", body = png.ToArray() };
        }

        static void Chunk(Stream png, string type, byte[] content)
        {
            // 12 extra bytes hold the length, the type and the CRC.
            var chunk = new byte[12 + content.Length];
            BigEndian(chunk, 0, (uint)content.Length);
            Encoding.ASCII.GetBytes(type, 0, 4, chunk, 4);
            content.CopyTo(chunk, 8);
            // This is PNG's CRC-32, reflected and bit by bit, with an all-ones start and an
            // inverted result. It covers the type and the data but not the length.
            uint crc = 0xFFFFFFFF;
            for (int i = 4; i < 8 + content.Length; i++) {
                crc ^= chunk[i];
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            BigEndian(chunk, 8 + content.Length, ~crc);
            png.Write(chunk, 0, chunk.Length);
        }

        static void BigEndian(byte[] buffer, int at, uint value)
        {
            // Most significant byte first: 300 becomes 00 00 01 2C.
            for (int i = 0; i < 4; i++) buffer[at + i] = (byte)(value >> (24 - 8 * i));
        }

        /// <summary>The fields of a multipart/form-data or application/x-www-form-urlencoded body.</summary>
        static Dictionary<string, byte[]> ReadForm(HttpListenerRequest request)
        {
            var body = new MemoryStream();
            request.InputStream.CopyTo(body);
            var bytes = body.ToArray();
            var form = new Dictionary<string, byte[]>();
            var type = request.ContentType ?? "";
            if (type.StartsWith("multipart/form-data")) {
                // The boundary comes from the Content-Type with any quotes removed. Parts are
                // separated by CRLF followed by "--" and the boundary.
                var boundary = "--" + type.Substring(type.IndexOf("boundary=") + 9).Split(';')[0].Trim().Trim('"');
                var marker = Encoding.ASCII.GetBytes("\r\n" + boundary);
                // When the boundary is missing, IndexOf's -1 plus its length is below
                // boundary.Length, so the loop never runs.
                var at = IndexOf(bytes, Encoding.ASCII.GetBytes(boundary), 0) + boundary.Length;
                // A '-' right after a boundary marks the closing "--" delimiter and ends the loop.
                while (at >= boundary.Length && at + 2 <= bytes.Length && bytes[at] != '-') {
                    var headersEnd = IndexOf(bytes, Encoding.ASCII.GetBytes("\r\n\r\n"), at);
                    var end = IndexOf(bytes, marker, headersEnd + 4);
                    if (headersEnd < 0 || end < 0) break;
                    var headers = Encoding.UTF8.GetString(bytes, at, headersEnd - at);
                    // The field name is read from the part's headers; its body is the bytes
                    // between the blank line and the next delimiter.
                    var name = Regex.Match(headers, "\\bname=\"?([^\";\r\n]*)").Groups[1].Value;
                    form[name] = bytes[(headersEnd + 4)..end];
                    at = end + marker.Length;
                }
            } else {
                // Each pair is split at its first '=', and UrlDecode turns '+' into a space.
                // Values are stored as UTF-8 bytes, like multipart ones.
                foreach (var pair in Encoding.UTF8.GetString(bytes).Split('&', StringSplitOptions.RemoveEmptyEntries)) {
                    var parts = pair.Split('=', 2);
                    form[WebUtility.UrlDecode(parts[0])] = Encoding.UTF8.GetBytes(WebUtility.UrlDecode(parts.Length > 1 ? parts[1] : ""));
                }
            }
            return form;
        }

        static int IndexOf(byte[] haystack, byte[] needle, int from)
        {
            // A plain byte-by-byte search. A negative start is clamped to 0, and -1 means not
            // found.
            for (int i = Math.Max(from, 0); i <= haystack.Length - needle.Length; i++) {
                int k = 0;
                while (k < needle.Length && haystack[i + k] == needle[k]) k++;
                if (k == needle.Length) return i;
            }
            return -1;
        }

        // ---- JSON ----

        static object Parse(string json)
        {
            // The document is disposed after conversion, so the result holds only plain .NET
            // values.
            using (var document = JsonDocument.Parse(json)) return Plain(document.RootElement);
        }

        static object Plain(JsonElement e)
        {
            switch (e.ValueKind) {
            case JsonValueKind.Object: {
                var d = new Dictionary<string, object>();
                foreach (var p in e.EnumerateObject()) d[p.Name] = Plain(p.Value);
                return d;
            }
            case JsonValueKind.Array: return e.EnumerateArray().Select(Plain).ToList();
            case JsonValueKind.String: return e.GetString();
            // Integral numbers that fit become long and others become double, which is why
            // servlets test values with `as long?`.
            case JsonValueKind.Number: { long l; return e.TryGetInt64(out l) ? (object)l : e.GetDouble(); }
            case JsonValueKind.True: return true;
            case JsonValueKind.False: return false;
            // JSON null becomes null.
            default: return null;
            }
        }

        static object Get(Dictionary<string, object> d, string key)
        {
            object value;
            // A missing key and a JSON null both give null.
            return d.TryGetValue(key, out value) ? value : null;
        }

        static string Str(Dictionary<string, object> d, string key)
        {
            var value = Get(d, key);
            // Invariant culture keeps numbers culture-neutral, e.g. 1.5 becomes "1.5". Booleans
            // become "True" or "False".
            return value == null ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
        }

        static string Required(Dictionary<string, object> d, string key)
        {
            var value = Str(d, key);
            // Null and empty values are both refused as missing.
            if (string.IsNullOrEmpty(value)) throw new Refusal("WRONG_PARAMETERS", "Missing " + key);
            return value;
        }

        static IEnumerable<string> Strings(Dictionary<string, object> d, string key)
        {
            var value = Get(d, key);
            // A single string becomes a one-element list, and a list yields its non-null items as
            // text. Anything else, whether missing, a number or an object, gives an empty
            // sequence.
            if (value is string) return new[] { (string)value };
            return (value as List<object> ?? new List<object>()).Where(v => v != null).Select(v => Convert.ToString(v, System.Globalization.CultureInfo.InvariantCulture));
        }
    }
}
