/*
 * Keeps one friend leaderboard per board ID. It refetches after 600 seconds, or after a
 * caller-given delay following a failure. RefreshLeaderboardIfNeeded starts a fetch once the
 * interval has passed. Poll drives the cached fetch, so its callbacks fire, reset the timer and
 * notify listeners.
 */
using UnityEngine;
using System;

using Drasania.Net;
public class RaceLeaderboard : Pollable {
	public const float RefreshSeconds = 600f;
	public Cached<Leaderboard>.CachedItemUpdatedDelegate onUpdate;
	public Cached<Leaderboard>.UpdateFailedDelegate onFail;

	private LeaderboardManager.CachedLeaderboard cachedLeaderboard;
	
	private DateTime lastRefreshTime;
	private float refreshIntervalSeconds;
	private string boardId;

	public bool didLastRefreshFail { get; private set; }

	public RaceLeaderboard(string boardId) {
		SetBoardId(boardId);
	}

	public void SetBoardId(string boardId) {
		if (this.boardId == boardId) { // No change.
			return;
		}
		this.boardId = boardId;
		// MinValue makes the next refresh check treat the board as expired, and dropping the cache
		// makes GetLeaderboard return null until a new fetch starts.
		lastRefreshTime = DateTime.MinValue; // Force fetch.
		refreshIntervalSeconds = RefreshSeconds;
		cachedLeaderboard = null;
	}

	public void RefreshLeaderboardIfNeeded(float failureRetrySeconds) {
		if (MonoSingleton<TurboNet>.instance.IsAuthenticated() == false) { // Let this function return gracefully even when badly configured.
			return;
		}
		// Zero marks a fetch in flight. Only the success or failure callback sets a non-zero
		// interval again.
		if (refreshIntervalSeconds == 0f) { // Fetch ongoing or got result? Let current cache live out its lifetime.
			return;
		}
		DateTime currentTime = DateTime.UtcNow;
		if (TimeUtil.IsUpToDate(currentTime, lastRefreshTime, refreshIntervalSeconds)) {
			return;
		}
		RefreshLeaderboardIfNeeded_Internal(failureRetrySeconds);
	}

	private void RefreshLeaderboardIfNeeded_Internal(float failureRetrySeconds) {
		Debug.Log("Fetching leaderboard boardId=" + boardId);

		LeaderboardManager leaderboardManager = MonoSingleton<TurboNet>.instance.leaderboardManager;
		cachedLeaderboard = leaderboardManager.FetchFriendLeaderboard(boardId);

		cachedLeaderboard.onUpdate = delegate(Leaderboard item) {
			Debug.Log("Updated leaderboard boardId=" + boardId);
			// Success restores the normal 600-second interval, counted from now.
			lastRefreshTime = DateTime.UtcNow;
			refreshIntervalSeconds = RefreshSeconds;
			if (onUpdate != null) {
				onUpdate(item);
			}
		};

		cachedLeaderboard.onFail = delegate(ResponseStatus status) {
			Debug.Log("Failed to update leaderboard boardId=" + boardId);
			lastRefreshTime = DateTime.UtcNow;
			// The caller's retry delay replaces the normal interval until the next success.
			refreshIntervalSeconds = failureRetrySeconds;
			didLastRefreshFail = true;
			if (onFail != null) {
				onFail(status);
			}
		};
		
		// Set after the callbacks are attached. Until one of them runs, RefreshLeaderboardIfNeeded
		// returns early.
		refreshIntervalSeconds = 0f; // Don't keep fetching until result is back and cache has expired.
		didLastRefreshFail = false;
	}

	public Leaderboard GetLeaderboard() {
		if (cachedLeaderboard == null) {
			return null;
		}
		// Returns null until a fetch has been started; after that, the cached object decides what
		// to return.
		return cachedLeaderboard.Get();
	}

	public void Poll() {
		if (cachedLeaderboard != null) {
			cachedLeaderboard.Poll();
		}
	}
}
