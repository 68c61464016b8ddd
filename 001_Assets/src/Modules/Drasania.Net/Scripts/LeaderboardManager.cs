/// Used to fetch and cache leaderboards that are persistent through the app's lifecycle.

using System;
using System.Collections;
using System.Collections.Generic;
using P31RestKit;
using UnityEngine;

namespace Drasania.Net
{
	/// <summary>
	/// Keeps a per-board cache of world and friend leaderboards and moves locally recorded scores
	/// to the server. Scores enter through AddScore or the localScores setter and wait in
	/// processQueue. ProcessScore fetches the friend board to decide whether the score beats the
	/// user's existing entry and which users it passes, then moves the task to uploadQueue, where
	/// UploadScore sends it. Poll drives the shared uploadScoreClient and resends stalled tasks.
	/// The Fetch methods return wrappers with their own clients, whose responses are written back
	/// into the shared leaderboards dictionary and merged with the local highscore.
	/// </summary>
	public class LeaderboardManager : Pollable {
		readonly static float secondsBetweenRequests = 0.5f; // Prevent sending too many consecutive requests.
		readonly static float secondsUntilRetry = 30f; // Time until unresolved requests will be ignored.

		private AuthenticatedClient							uploadScoreClient;
		/// <summary>
		/// Holds tasks waiting for the friend-board check; finished tasks are not removed when they
		/// complete but are dropped when Poll dequeues them.
		/// </summary>
		private Queue<ScoreTask>							processQueue = new Queue<ScoreTask>();
		/// <summary>
		/// Holds tasks waiting for SetHighscore; like processQueue, uploaded tasks linger until
		/// Poll dequeues them.
		/// </summary>
		private Queue<ScoreTask>							uploadQueue = new Queue<ScoreTask>();
		private string										game;
		private string										platform;
		private string										version;
		private string										protocolVersion;
		private User										user;
		private FacebookFriendManager						m_facebookFriendManager;
		private TwitterFriendManager						m_twitterFriendManager;
		private DummyFriendManager							m_gameCenterFriendManager;
		private DummyFriendManager							m_googlePlayFriendManager;
		private FollowManager								m_followManager;
		private LocalScores									m_localScores;


		public LeaderboardManager (string game, string gameVersion,  string platform, string protocolVersion, User user, LocalScores localScores = null) {
			// Assigning through the property runs its setter, which clears both queues and the
			// cache and queues every pending score; field initializers have already created those
			// collections.
			this.localScores = (localScores == null) ? new LocalScores() : localScores;

			timeOfLastRequest = DateTime.UtcNow.AddYears(-1); // Ensure first request succeeds
			// MinValue marks that nothing has been uploaded since construction.
			lastUploadedScoreTime = DateTime.MinValue;
			// Built before any friend manager exists; the setters below hand managers to this
			// client afterwards.
			uploadScoreClient = new AuthenticatedClient(game, gameVersion, platform, protocolVersion, user);
			this.game = game;
			this.version = gameVersion;
			this.platform = platform;
			this.protocolVersion = protocolVersion;
			this.user = user;
		}

		/// <summary>
		/// Written by ProcessScore and UploadScore; Poll compares it with secondsBetweenRequests to
		/// throttle its work.
		/// </summary>
		public DateTime timeOfLastRequest { private get; set; }
		public DateTime lastUploadedScoreTime { get; private set; }
		public string lastUploadedBoardId { get; private set; }

		/// <summary>
		/// Each setter stores the manager for later InstantiateClient calls and also pushes it into
		/// uploadScoreClient, which is never rebuilt.
		/// </summary>
		public FacebookFriendManager facebookFriendManager {
			set {
				m_facebookFriendManager = value;
				uploadScoreClient.facebookFriendManager = value;
			}
		}

		public TwitterFriendManager twitterFriendManager {
			set {
				m_twitterFriendManager = value;
				uploadScoreClient.twitterFriendManager = value;
			}
		}

		public DummyFriendManager gameCenterFriendManager {
			set {
				m_gameCenterFriendManager = value;
				uploadScoreClient.gameCenterFriendManager = value;
			}
		}

		public DummyFriendManager googlePlayFriendManager {
			set {
				m_googlePlayFriendManager = value;
				uploadScoreClient.googlePlayFriendManager = value;
			}
		}

		public FollowManager followManager {
			set {
				m_followManager = value;
				uploadScoreClient.followManager = value;
			}
		}

		public LocalScores localScores {
			get {
				return m_localScores;
			}
			// Replacing local scores discards all queued tasks and cached boards, then queues a
			// task for every score not yet uploaded; nothing is sent here, Poll picks the tasks
			// up.
			set {
				m_localScores = value;
				processQueue.Clear();
				uploadQueue.Clear();
				leaderboards.Clear();
				foreach (LocalScores.Score score in m_localScores)
				{
					if(!score.uploaded)
					{
						var scoreTask = new ScoreTask(score);
						processQueue.Enqueue(scoreTask);
					}
				}
			}
		}
	
		/// <summary>
		/// Copies the managers present at call time, so managers set later reach only
		/// uploadScoreClient and clients created afterwards.
		/// </summary>
		private AuthenticatedClient InstantiateClient() {
			return new AuthenticatedClient(game, version, platform, protocolVersion, user) {
				facebookFriendManager = m_facebookFriendManager,
				twitterFriendManager = m_twitterFriendManager,
				gameCenterFriendManager = m_gameCenterFriendManager,
				googlePlayFriendManager = m_googlePlayFriendManager,
				followManager = m_followManager
			};
		}

		#region Cached requests

		/// <summary>
		/// Values are used as indices into each board's list in leaderboards: WORLD is slot 0,
		/// FRIEND slot 1.
		/// </summary>
		public enum LeaderboardType {
			WORLD,
			FRIEND
		}

		/// <summary>
		/// Returns at once with the cached board, or an empty one, plus the local highscore; the
		/// wrapper's constructor starts the request, and the fresh board arrives through the
		/// wrapper's own Poll.
		/// </summary>
		public CachedLeaderboard FetchFriendLeaderboard(string boardId) 
		{
			Leaderboard leaderboard = InsertLocalScore(GetCachedLeaderboard(boardId, LeaderboardType.FRIEND));

			return new CachedFriendLeaderboard(leaderboard, this);
		}

		public CachedLeaderboard FetchWorldLeaderboard(string boardId) {
			Leaderboard leaderboard = InsertLocalScore(GetCachedLeaderboard(boardId, LeaderboardType.WORLD));

			// A null cursor requests the first page; true means the local score is merged into the
			// response.
			return new CachedWorldLeaderboard(leaderboard, this, null, true);
		}

		/// <summary>
		/// Uses the page's cursor; if the local score was already inserted into an earlier page,
		/// false is passed so this page removes the user's entry instead.
		/// </summary>
		public CachedLeaderboard FetchNextLeaderboard(Leaderboard leaderboard) {
			return new CachedWorldLeaderboard(leaderboard, this, leaderboard.cursor, !leaderboard.didInsertLocalScore);
		}

		public abstract class CachedLeaderboard : Cached<Leaderboard> {
			protected AuthenticatedClient client;
			protected LeaderboardManager leaderboardManager;

			protected CachedLeaderboard(Leaderboard leaderboard, LeaderboardManager leaderboardManager, string cursor) : base(leaderboard) {
				this.leaderboardManager = leaderboardManager;
				// GetLeaderboard runs inside this base constructor, before subclass fields such as
				// insertLocalScore are assigned, so those fields are read only in response
				// callbacks.
				this.client = leaderboardManager.InstantiateClient();
				GetLeaderboard(leaderboard, cursor);
			}

			protected abstract void GetLeaderboard(Leaderboard leaderboard, string cursor);

			/// <summary>
			/// MinValue when the wrapper holds no board.
			/// </summary>
			public DateTime lastFetched {
				get {
					Leaderboard leaderboard = this.Get();
					return leaderboard == null ? DateTime.MinValue : leaderboard.lastFetched;
				}
			}

			/// <summary>
			/// Stops polling its client once the base reports updated or failed.
			/// </summary>
			public override void Poll() {
				if (client != null && !updated && !failed) {
					client.Poll();
				}
			}
		}

		public class CachedFriendLeaderboard : CachedLeaderboard {

			public CachedFriendLeaderboard(Leaderboard leaderboard, LeaderboardManager leaderboardManager) : base(leaderboard, leaderboardManager, null) {}

			/// <summary>
			/// CacheLeaderboard returns the stored object and InsertLocalScore changes it in place,
			/// so the cached friend board also carries the local score.
			/// </summary>
			protected void UpdateCachedLeaderboard(Leaderboard leaderboard) {
				leaderboard = leaderboardManager.InsertLocalScore(leaderboardManager.CacheLeaderboard(leaderboard, LeaderboardType.FRIEND));
				UpdateFinished(leaderboard);
			}

			protected override void GetLeaderboard(Leaderboard leaderboard, string cursor) {
				client.GetFollowingLeaderboard(leaderboard.boardId, UpdateCachedLeaderboard, UpdateFailed);
			}
		}

		public class CachedWorldLeaderboard : CachedLeaderboard {
			bool insertLocalScore;

			public CachedWorldLeaderboard(Leaderboard leaderboard, LeaderboardManager leaderboardManager, string cursor,  bool insertLocalScore) : base(leaderboard, leaderboardManager, cursor) {
				this.insertLocalScore = insertLocalScore;
			}

			/// <summary>
			/// Only first-page responses pass through here into the cache; cursor pages go straight
			/// to GetLeaderboardFinished, so the cache keeps only the first page of each board.
			/// </summary>
			protected void UpdateCachedLeaderboard(Leaderboard leaderboard) {
				GetLeaderboardFinished(leaderboardManager.CacheLeaderboard(leaderboard, LeaderboardType.WORLD));
			}

			protected void GetLeaderboardFinished(Leaderboard leaderboard) {
				if (insertLocalScore) {
					leaderboard = leaderboardManager.InsertLocalScore(leaderboard);
				} else {
					// Marked as inserted even while removing, so fetching the next page from this
					// one again passes false.
					leaderboard.didInsertLocalScore = true;
					leaderboard = leaderboardManager.RemoveLocalScore(leaderboard);
				}
				UpdateFinished(leaderboard);
			}
			
			protected override void GetLeaderboard(Leaderboard leaderboard, string cursor) {
				if (cursor == null) {
					client.GetLeaderboard(leaderboard.boardId, UpdateCachedLeaderboard, UpdateFailed);
				} else {
					client.GetLeaderboard(leaderboard.boardId, GetLeaderboardFinished, UpdateFailed, cursor);
				}
			}
 		}

		/// <summary>
		/// Maps a board id to a list with one Leaderboard per LeaderboardType, indexed by the enum
		/// value.
		/// </summary>
		private Dictionary<string, IList<Leaderboard>> leaderboards = new Dictionary<string, IList<Leaderboard>>();

		private Leaderboard CacheLeaderboard(Leaderboard newLeaderboard, LeaderboardType type) {
			string boardId = newLeaderboard.boardId;
			Leaderboard oldLeaderboard = leaderboards.ContainsKey(boardId) ? leaderboards[boardId][(int) type] : null;
			// Replaces the cached board when none exists, when the response is newer, or when the
			// cached time lies in the future. Example: cached at 12:05 while now is 12:00 is
			// replaced even by a board fetched at 11:59.
			if (oldLeaderboard == null || oldLeaderboard.lastFetched < newLeaderboard.lastFetched || oldLeaderboard.lastFetched > DateTime.UtcNow) {
				IList<Leaderboard> leaderboardPair = null;
				if (!leaderboards.ContainsKey(boardId)) {
					leaderboardPair = new List<Leaderboard>();
					// The first time a board is seen, every slot gets an empty Leaderboard, so the
					// other type can be indexed without a null check.
					for (int i = 0, n = Enum.GetValues(typeof(LeaderboardType)).Length; i < n; i++) {
						leaderboardPair.Add(new Leaderboard(newLeaderboard.boardId));
					}
				} else {
					leaderboardPair = leaderboards[boardId];
				}
				leaderboardPair[(int) type] = newLeaderboard;
				leaderboards[boardId] = leaderboardPair;
			}
			// May return the older cached board when newLeaderboard was rejected.
			return leaderboards[boardId][(int) type];
		}
		
		#endregion

		#region Local scores

		private Leaderboard InsertLocalScore(Leaderboard leaderboard) {
			string boardId = leaderboard.boardId;
			LocalScores.Score localHighscore = localScores.FindScore(boardId);
			if (localHighscore != null) {
				// On a first page (no cursor) the local score is always added; on a later page it
				// is added only if it compares below zero against the page's last sorted entry,
				// and never to an empty page.
				if (leaderboard.cursor == null) {
					leaderboard.AddScore(user, localHighscore);
					leaderboard.didInsertLocalScore = true;
				} else {
					IList<Highscore> sortedList = leaderboard.GetSortedList();
					if (sortedList.Count > 0 && localHighscore.CompareTo(sortedList[sortedList.Count - 1]) < 0) {
						leaderboard.AddScore(user, localHighscore);
						leaderboard.didInsertLocalScore = true;
					}
				}
			}
			return leaderboard;
		}

		private Leaderboard RemoveLocalScore(Leaderboard leaderboard) {
			// Removes by user id, so any entry for the current user goes, including one sent by
			// the server.
			leaderboard.RemoveScore(user.userId);
			return leaderboard;
		}

		private Leaderboard GetCachedLeaderboard(string boardId, LeaderboardType type) {
			return leaderboards.ContainsKey(boardId) ? leaderboards[boardId][(int) type] : new Leaderboard(boardId);
		}
		
		#endregion

		#region "Whole Lot O' Score Management Stuff"

		/// <summary>
		/// localScores.AddScore may return null, in which case nothing is queued and null is
		/// returned. Otherwise the task is processed at once and also stays in processQueue so Poll
		/// can retry it.
		/// </summary>
		public ScoreTask AddScore(IList<string> boardIds, IList<string> boardNames, string blobFilePath, long score, long? secondaryScore = null, IList<string> playedUserIds = null, Dictionary<string, string> properties = null) {
			
			LocalScores.Score newScore = localScores.AddScore(boardIds, boardNames, blobFilePath, score, secondaryScore, playedUserIds, properties);
			ScoreTask scoreTask = null;
			
			if (newScore != null) {
				scoreTask = new ScoreTask(newScore);
				processQueue.Enqueue(scoreTask);
				ProcessScore(scoreTask);
			}
			return scoreTask;
		}

 		public class ScoreTask {
			public LocalScores.Score score { get; private set; }

			public bool uploaded {
				get { return score.uploaded; }
				set { score.uploaded = value; }
			}

			public bool processed { get; set; }

			public DateTime latestRetry { get; set; }

			public ScoreTask(LocalScores.Score score) {
				this.score = score;
			}

			public static IComparer<ScoreTask> SortByLatestRetryAsc() {
				return new SortByLatestRetryAscComparer();
			}

			private class SortByLatestRetryAscComparer : IComparer<ScoreTask> {
				public int Compare(ScoreTask x, ScoreTask y) {
					if (x.latestRetry > y.latestRetry) 
						return 1;
					
					if (x.latestRetry < y.latestRetry)
						return -1;
					
					return 0;
				}
			}
		}

		private void ProcessScore(ScoreTask scoreTask) {
			// Stamping both times throttles Poll and keeps this task from being retried within
			// secondsUntilRetry.
			scoreTask.latestRetry = timeOfLastRequest = DateTime.UtcNow;
			LocalScores.Score myScore = scoreTask.score;

			// Only the first board id decides the outcome for all boards of the score.
			uploadScoreClient.GetFollowingLeaderboard(myScore.boardIds[0], delegate(Leaderboard leaderboard) {
				CacheLeaderboard(leaderboard, LeaderboardType.FRIEND);
				if (!scoreTask.uploaded) {
					IList<Highscore> sortedList = leaderboard.GetSortedList();
					List<string> passedUserIds = new List<string>();
					
					bool foundUser = false;
					bool isPassAll = true;
					bool shouldUpload = true;

					// Walks from the end. Example: sorted [A, B, me, C] where the new score
					// compares below zero to C, B and me and at least zero to A; C is collected,
					// my entry clears the list, B is added, A stops collection, giving [B].
					for (int i = sortedList.Count - 1; i >= 0; i--) {
						Highscore highscore = sortedList[i];

						if (myScore.CompareTo(highscore) >= 0) {
							isPassAll = false;
						}

	                    if (!foundUser && highscore.userId == user.userId) {
							foundUser = true;
							passedUserIds.Clear();
							
							// When the new score does not compare below the user's existing entry,
							// the server entry is stored locally, the score counts as uploaded and
							// nothing is sent.
							if (myScore.CompareTo(highscore) >= 0) {
								shouldUpload = false;
								myScore.uploaded = true;
								localScores.AddScore(myScore.boardIds, myScore.boardNames, highscore);
								break;
							}
	                    } else if (isPassAll) {
							passedUserIds.Add(highscore.userId);
						}
					}
					// Set on both outcomes, so Poll drops the task from processQueue.
					scoreTask.processed = true;

					if (shouldUpload) {
						myScore.passedUserIds = passedUserIds;
						uploadQueue.Enqueue(scoreTask);
						UploadScore(scoreTask);
						// Merges the local score into the just-cached friend board while the
						// upload is still pending.
						InsertLocalScore(leaderboard);
					}
				}
			},
				delegate(ResponseStatus status, string errorMessage) { }
			);
		}

		private void UploadScore(ScoreTask scoreTask) {
			scoreTask.latestRetry = timeOfLastRequest = DateTime.UtcNow;
			LocalScores.Score myScore = scoreTask.score;
			byte[] blobData = myScore.GetBlobData();

			// A score with a blob path but no readable data is dropped for good; a score with no
			// path uploads with a null blob.
			if (blobData == null && !String.IsNullOrEmpty(myScore.blobFilePath)) {
				Debug.LogError("Blobdata is null, cannot upload score");
				scoreTask.uploaded = true;
				localScores.RemoveScore(myScore);
				return;
			}

			// The error handler is empty, so a failed upload stays pending for Poll to retry; the
			// third callback also ends the task but removes the local score and refreshes the
			// cached friend board.
			uploadScoreClient.SetHighscore(myScore.boardIds, myScore.boardNames, myScore.score, myScore.secondaryScore, myScore.passedUserIds, myScore.playedUserIds, myScore.properties, blobData, myScore.uuid, delegate() {
				scoreTask.uploaded = true;
				lastUploadedScoreTime = DateTime.UtcNow;
				lastUploadedBoardId = myScore.boardIds[0];
				Debug.Log("Uploaded new score: " + myScore.score + " on " + ArrayUtil.ToString(myScore.boardIds));
			}, 
				delegate(ResponseStatus status, string errorMessage) { }
			, delegate() {
				scoreTask.uploaded = true;
				localScores.RemoveScore(myScore); 
			
				uploadScoreClient.GetFollowingLeaderboard(myScore.boardIds[0], delegate(Leaderboard leaderboard) {
					InsertLocalScore(CacheLeaderboard(leaderboard, LeaderboardType.FRIEND));
				},
					delegate(ResponseStatus status, string errorMessage) { }
				);
			});
		}

		/// <summary>
		/// This is the only place uploadScoreClient is polled; wrapper clients are polled by their
		/// wrappers.
		/// </summary>
		public void Poll() {
			uploadScoreClient.Poll();

			DateTime now = DateTime.UtcNow;
			if (!TimeUtil.IsUpToDate(now, timeOfLastRequest, secondsBetweenRequests))
			{
				// The loop below discards finished tasks from the front; it may exit holding a
				// finished one, hence the recheck. At most one live task is handled per call and
				// it goes back to the tail so others rotate.
				ScoreTask scoreTask = null;
				while (processQueue.Count > 0 && (scoreTask = processQueue.Dequeue()) != null && (scoreTask.processed || scoreTask.uploaded));
				
				if (scoreTask != null && !scoreTask.processed && !scoreTask.uploaded) {
					// Resent only when its last attempt is older than secondsUntilRetry; either
					// way it is queued again.
					if (!TimeUtil.IsUpToDate(now, scoreTask.latestRetry, secondsUntilRetry)) {
						ProcessScore(scoreTask);
					}
					processQueue.Enqueue(scoreTask);
				}

				// Cleared so a task left from the process loop is not mistaken for an upload task.
				scoreTask = null;
				while (uploadQueue.Count > 0 && (scoreTask = uploadQueue.Dequeue()) != null && scoreTask.uploaded);
				if (scoreTask != null && !scoreTask.uploaded) {
					if (!TimeUtil.IsUpToDate(now, scoreTask.latestRetry, secondsUntilRetry)) {
						UploadScore(scoreTask);
					}
					uploadQueue.Enqueue(scoreTask);
				}
			}
		}

		/// <summary>
		/// Counts only live tasks, since finished ones stay queued until Poll removes them.
		/// </summary>
		public int processQueueSize {
			get {
				int size = 0;
				foreach(ScoreTask scoreTask in processQueue) {
					if (!scoreTask.processed && !scoreTask.uploaded)
						size++;
				}
				return size;
			}
		}

		/// <summary>
		/// Counts tasks not yet uploaded, skipping the finished ones still queued.
		/// </summary>
		public int uploadQueueSize {
			get {
				int size = 0;
				foreach(ScoreTask scoreTask in uploadQueue) {
					if (!scoreTask.uploaded)
						size++;
				}
				return size;
			}
		}

		#endregion
	}
}
