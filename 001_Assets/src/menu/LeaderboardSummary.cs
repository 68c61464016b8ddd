/*
 * Shows the player's rank, player count and leader on one leaderboard at the global, division,
 * national, regional and friends levels. Refresh picks the board and takes its rank and leader
 * caches from the jam manager. It marks both caches stale, gives them the list of board IDs to
 * cover, and draws at once from whatever is already cached. Each frame Update refreshes both
 * caches and polls their listeners, which hide or show the no-connection panel and redraw a
 * section only when its cache file was updated. The friends list is fetched separately and polled
 * until its first update arrives.
 */
using System;
using Drasania.Net;
using UnityEngine;

public class LeaderboardSummary : MonoBehaviour
{
	[SerializeField] UILabel lblGlobalRank;
	[SerializeField] UILabel lblGlobalPlayers;
	[SerializeField] UILabel lblGlobalLeader;

	[SerializeField] UILabel lblDivisionNumber;

	[SerializeField] UILabel lblDivisionRank;
	[SerializeField] UILabel lblDivisionPlayers;
	[SerializeField] UILabel lblDivisionLeader;

	[SerializeField] UILabel lblNationalRank;
	[SerializeField] UILabel lblNationalPlayers;
	[SerializeField] UILabel lblNationalLeader;

	[SerializeField] UILabel lblRegionalRank;
	[SerializeField] UILabel lblRegionalPlayers;
	[SerializeField] UILabel lblRegionalLeader;

	[SerializeField] UILabel lblSocialRank;
	[SerializeField] UILabel lblSocialPlayers;
	[SerializeField] UILabel lblSocialLeader;

	[SerializeField] NoConnection noConnection;

	/// <summary>
	/// Placeholder until Refresh supplies the real board; the caches stay null until then, so
	/// Update does nothing.
	/// </summary>
	private BoardId board = new BoardId("uninitialized");
	/// <summary>
	/// Base size read once in Awake, so shrinking the division number for large divisions never
	/// compounds across redraws.
	/// </summary>
	private int lblDivisionNumberFontSize;

	private FileCacheListener cachedBoardRanksListener;
	private FileCacheListener cachedBoardLeadersListener;

	private CachedBoardRanks cachedBoardRanks;
	private CachedBoardLeaders cachedBoardLeaders;
	/// <summary>
	/// Friend leaderboard still waiting for its update; Update polls it while it is non-null.
	/// </summary>
	private Pollable leaderboardUpdater;

	public DateTime lastRefreshTime
	{
		// DateTime.MinValue when no board is loaded, so any upload time counts as newer.
		get { return cachedBoardRanks != null ? cachedBoardRanks.lastRequestTime : DateTime.MinValue; }
	}

	private void Awake()
	{
		lblDivisionNumberFontSize = lblDivisionNumber.fontSize;
	}

	private void Start()
	{
		// Only Success and ConnectionFailed change anything; a success that left the file
		// unchanged hides the no-connection panel without redrawing.
		cachedBoardRanksListener = new FileCacheListener((fileStatus, status, errorMessage) =>
		{
			switch (status)
			{
			case FileCacheStatus.Success:
				noConnection.Hide();

				if (fileStatus == FileCacheFileStatus.Updated)
					DisplayBoardRanks();
				break;
			case FileCacheStatus.ConnectionFailed:
				noConnection.Show();
				break;
			default:
				break;
			}
		});

		cachedBoardLeadersListener = new FileCacheListener((fileStatus, status, errorMessage) =>
		{
			switch (status)
			{
			case FileCacheStatus.Success:
				noConnection.Hide();

				if (fileStatus == FileCacheFileStatus.Updated)
					DisplayBoardLeaders();
				break;
			case FileCacheStatus.ConnectionFailed:
				noConnection.Show();
				break;
			default:
				break;
			}
		});
	}

	public bool IsUpToDate()
	{
		return cachedBoardRanks.isUpToDate;
	}

	/// <summary>
	/// Returns false unless the player's last upload went to this board. Otherwise it is true when
	/// the ranks were last requested before that upload, or when either time lies after the current
	/// UTC time. Example: requested at 10:00, uploaded at 10:05, now 10:06 gives true.
	/// </summary>
	public bool DidPlayerUploadNewScore()
	{
		var turboNet = MonoSingleton<TurboNet>.instance;
		if (turboNet.leaderboardManager.lastUploadedBoardId != board.id)
			return false;

		var playerUploadTime = turboNet.leaderboardManager.lastUploadedScoreTime;
		var currentTime = DateTime.UtcNow;

		var didUpload = (
			lastRefreshTime < playerUploadTime ||
			lastRefreshTime > currentTime ||
			playerUploadTime > currentTime);
		return didUpload;
	}

	public void MarkOutOfDate()
	{
		if (cachedBoardRanks != null)
			cachedBoardRanks.MarkOutOfDate();
		if (cachedBoardLeaders != null)
			cachedBoardLeaders.MarkOutOfDate();
	}

	public void Refresh(BoardId board)
	{
		this.board = board;
		var playerBoards = board.GetBoardIdList(PublicProfile.GetMe(), MonoSingleton<TurboNet>.instance.jamManager.jamDivision);

		// Dropping the old friend board stops Update polling it; DisplayBoardRanks below installs
		// the one for the new board.
		leaderboardUpdater = null;
		cachedBoardRanks = MonoSingleton<TurboNet>.instance.jamManager.GetCachedBoardRanks(board.id);
		cachedBoardRanks.MarkOutOfDate();
		cachedBoardLeaders = MonoSingleton<TurboNet>.instance.jamManager.GetCachedBoardLeaders(board.id);
		cachedBoardLeaders.MarkOutOfDate();

		// Both caches get the same ID list, so ranks and leaders cover the same set of boards.
		cachedBoardRanks.SetBoardIds(playerBoards.ToArray());
		cachedBoardLeaders.SetBoardIds(playerBoards.ToArray());

		DisplayBoardRanks();
		DisplayBoardLeaders();
	}

	private void DisplayBoardRanks()
	{
		var jamManager = MonoSingleton<TurboNet>.instance.jamManager;
		var jamDivision = jamManager.jamDivision;
		var me = PublicProfile.GetMe();
		var myNation = me.nation;
		var myRegion = me.region;

		lblDivisionNumber.text = string.Format("{0}", jamDivision.division);
		// Divisions of 10 or more are drawn 10 points smaller: at base 40, division 7 stays 40 and
		// division 12 becomes 30.
		lblDivisionNumber.fontSize = jamDivision.division < 10 ? lblDivisionNumberFontSize : lblDivisionNumberFontSize - 10;

		// With no cache or no cached data an empty BoardRankList is used, so the lookups below
		// never run against null.
		var ranks = cachedBoardRanks != null ? cachedBoardRanks.Get() : null;
		if (ranks == null) ranks = new BoardRankList();

		BoardRank rank;
		long numberOfScores = 0;
		var boardId = board.id;

		rank = ranks.GetRankByBoardId(boardId);
		// Ranks are zero-based: rank 0 out of 120 scores shows "1" and " / 120"; a missing rank
		// shows "-", and a count of zero leaves the players label empty.
		lblGlobalRank.text = rank.rank.HasValue ? string.Format("{0}", rank.rank + 1) : "-";
		numberOfScores = rank.numberOfScores.HasValue ? rank.numberOfScores.Value : 0;
		if (numberOfScores > 0)
			lblGlobalPlayers.text = string.Format(" / {0}", numberOfScores);
		else
			lblGlobalPlayers.text = string.Empty;
		// Moves the " / N" label to start where the rank text ends, so the two read as one string
		// whatever the rank's width.
		AlignRightBehindLeft(lblGlobalRank.transform, lblGlobalPlayers.transform);

		var divisionBoardId = board.GetDivisionId(jamDivision.division);
		rank = ranks.GetRankByBoardId(divisionBoardId);
		lblDivisionRank.text = rank.rank.HasValue ? string.Format("{0}", rank.rank + 1) : "-";
		numberOfScores = rank.numberOfScores.HasValue ? rank.numberOfScores.Value : 0;
		if (numberOfScores > 0)
			lblDivisionPlayers.text = string.Format(" / {0}", numberOfScores);
		else
			lblDivisionPlayers.text = string.Empty;
		AlignRightBehindLeft(lblDivisionRank.transform, lblDivisionPlayers.transform);

		// Without a nation the national row shows "-" and no count; the regional row is checked
		// against the region on its own.
		if (myNation != null)
		{
			var nationalBoardId = board.GetNationalId(myNation);
			rank = ranks.GetRankByBoardId(nationalBoardId);
			lblNationalRank.text = rank.rank.HasValue ? string.Format("{0}", rank.rank + 1) : "-";
			numberOfScores = rank.numberOfScores.HasValue ? rank.numberOfScores.Value : 0;
			if (numberOfScores > 0)
				lblNationalPlayers.text = string.Format(" / {0}", numberOfScores);
			else
				lblNationalPlayers.text = string.Empty;
			AlignRightBehindLeft(lblNationalRank.transform, lblNationalPlayers.transform);
		}
		else
		{
			lblNationalRank.text = "-";
			lblNationalPlayers.text = string.Empty;
		}

		if (myRegion != null)
		{
			var regionalBoardId = board.GetRegionalId(myNation, myRegion);
			rank = ranks.GetRankByBoardId(regionalBoardId);
			lblRegionalRank.text = rank.rank.HasValue ? string.Format("{0}", rank.rank + 1) : "-";
			numberOfScores = rank.numberOfScores.HasValue ? rank.numberOfScores.Value : 0;
			if (numberOfScores > 0)
				lblRegionalPlayers.text = string.Format(" / {0}", numberOfScores);
			else
				lblRegionalPlayers.text = string.Empty;
			AlignRightBehindLeft(lblRegionalRank.transform, lblRegionalPlayers.transform);
		}
		else
		{
			lblRegionalRank.text = "-";
			lblRegionalPlayers.text = string.Empty;
		}

		// Order matters: the direct call clears leaderboardUpdater, then it is set to this
		// leaderboard so Update keeps polling it. When onUpdate later fires, the callback clears
		// it again and polling stops.
		var leaderboard = MonoSingleton<TurboNet>.instance.leaderboardManager.FetchFriendLeaderboard(boardId);
		DisplaySocialRankAndLeader(leaderboard.Get());
		leaderboard.onUpdate = DisplaySocialRankAndLeader;
		leaderboardUpdater = leaderboard;
	}

	private void DisplayBoardLeaders()
	{
		var jamManager = MonoSingleton<TurboNet>.instance.jamManager;
		var round = jamManager.cachedJamRound.Get();
		var jamDivision = jamManager.jamDivision;
		var me = PublicProfile.GetMe();
		var myNation = me.nation;
		var myRegion = me.region;

		var leaders = cachedBoardLeaders != null ? cachedBoardLeaders.Get() : null;
		if (leaders == null) leaders = new BoardLeaders();

		var boardId = board.id;
		// Each leader is looked up in the dictionary by board ID; a board with no entry gets an
		// empty label, while a missing nation or region shows "-".
		var boardLeader = leaders.dict.ContainsKey(boardId) ? (BoardLeader?)leaders.dict[boardId] : null;
		lblGlobalLeader.text = boardLeader.HasValue ? boardLeader.ToString() : string.Empty;

		var divisionBoardId = board.GetDivisionId(jamDivision.division);
		boardLeader = leaders.dict.ContainsKey(divisionBoardId) ? (BoardLeader?)leaders.dict[divisionBoardId] : null;
		lblDivisionLeader.text = boardLeader.HasValue ? boardLeader.ToString() : string.Empty;

		if (myNation != null)
		{
			var nationalBoardId = board.GetNationalId(myNation);
			boardLeader = leaders.dict.ContainsKey(nationalBoardId) ? (BoardLeader?)leaders.dict[nationalBoardId] : null;
			lblNationalLeader.text = boardLeader.HasValue ? boardLeader.ToString() : string.Empty;
		}
		else
		{
			lblNationalLeader.text = "-";
		}

		if (myRegion != null)
		{
			var regionalBoardId = board.GetRegionalId(myNation, myRegion);
			boardLeader = leaders.dict.ContainsKey(regionalBoardId) ? (BoardLeader?)leaders.dict[regionalBoardId] : null;
			lblRegionalLeader.text = boardLeader.HasValue ? boardLeader.ToString() : string.Empty;
		}
		else
		{
			lblRegionalLeader.text = "-";
		}
	}

	private void DisplaySocialRankAndLeader(Leaderboard leaderboard)
	{
		leaderboardUpdater = null;
		var localScore = MonoSingleton<TurboNet>.instance.GetLocalScores() != null ? MonoSingleton<TurboNet>.instance.GetLocalScores().FindScore(board.id) : null;
		var leader = (string)null;
		var count = 0;
		var rank = -1;
		// Scores are walked in list order: the first entry is the leader, and the rank is the
		// 1-based position of the first entry that is the player or that the local score compares
		// at or below (CompareTo ≤ 0). Example: five entries with the player third give "3" and "
		// / 5"; an empty list gives "-", no count and no leader.
		foreach (var score in leaderboard)
		{
			if (rank < 0)
			{
				if (score.userId == PublicProfile.GetMe().userId)
					rank = count + 1;
				else if (localScore != null && localScore.CompareTo(score) <= 0)
					rank = count + 1;
			}

			if (count == 0)
				leader = score.username;
			count++;
		}
		var numberOfScores = count;

		lblSocialRank.text = rank > 0 ? string.Format("{0}", rank) : "-";
		if (numberOfScores > 0)
			lblSocialPlayers.text = string.Format(" / {0}", numberOfScores);
		else
			lblSocialPlayers.text = string.Empty;
		lblSocialLeader.text = leader != null ? leader : string.Empty;
		AlignRightBehindLeft(lblSocialRank.transform, lblSocialPlayers.transform);
	}

	private void Update()
	{
		if (cachedBoardRanks != null)
		{
			// Runs every frame: the cache is given its listener and the listener is polled, so any
			// status change reaches the callbacks built in Start.
			cachedBoardRanks.Refresh(cachedBoardRanksListener);
			cachedBoardRanksListener.Poll();
		}

		if (cachedBoardLeaders != null)
		{
			cachedBoardLeaders.Refresh(cachedBoardLeadersListener);
			cachedBoardLeadersListener.Poll();
		}

		if (leaderboardUpdater != null)
			leaderboardUpdater.Poll();
	}

	private void AlignRightBehindLeft(Transform left, Transform right)
	{
		// The left label's width is measured from its widget bounds; the right label keeps the
		// left one's y and z.
		var bounds = NGUIMath.CalculateRelativeWidgetBounds(left);
		right.localPosition = new Vector3(left.localPosition.x + bounds.size.x, left.localPosition.y, left.localPosition.z);
	}
}
