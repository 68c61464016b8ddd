/*
 * Tells the TurboNet server, in batches of at most MaxBatch ids per network, which Facebook and
 * Twitter friends the user follows. Accepted ids are kept in a JSON file at savePath so they
 * aren't sent again. Poll advances an in-flight request, waits RetrySeconds after a failure, keeps
 * sending while friends remain, and otherwise restarts only when a friend manager reports a newer
 * list. UpdateFollowingNow builds batches from the managers given to the Set methods, and the
 * response callback moves each accepted batch into the followed sets and saves them.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Drasania.Net;

public class FollowManager : Drasania.Net.Pollable
{
	/// <summary>
	/// Delay after a failed request, measured from lastUpdateTime through TimeUtil.IsUpToDate,
	/// before Poll sends again.
	/// </summary>
	const float RetrySeconds = 10.0f;
	const int MaxBatch = 30;
	
	/// <summary>
	/// Set true by UpdateFollowingNow only when every present manager is ready and there is nothing
	/// left to send. It is false while a batch is out.
	/// </summary>
	bool _allFollowingsCompleted;
	bool _lastRequestFailed;
	
	public Drasania.Net.User user;
	Drasania.Net.AuthenticatedClient client;
	
	Drasania.Net.FacebookFriendManager facebookFriendManager;
	Drasania.Net.TwitterFriendManager twitterFriendManager;
	
	List<string> facebookBatch = new List<string>();
	HashSet<string> followedFacebookUsers = new HashSet<string>();
	
	List<string> twitterBatch = new List<string>();
	HashSet<string> followedTwitterUsers = new HashSet<string>();
	
	string savePath;
	
	/// <summary>
	/// Time of the last send, or of the last pass that found nothing to send. MinValue means never.
	/// </summary>
	DateTime lastUpdateTime = DateTime.MinValue;
	
	public FollowManager(string savePath)
	{
		this.savePath = savePath;
		Load();
	}
	
	public bool allFollowingsCompleted {
		get {
			return _allFollowingsCompleted;
		}
	}
	
	public bool lastRequestFailed {
		get {
			return _lastRequestFailed;
		}
	}
	
	public void SetFacebookFriendManager(Drasania.Net.FacebookFriendManager manager)
	{
		facebookFriendManager = manager;
	}
	
	public void SetTwitterFriendManager(Drasania.Net.TwitterFriendManager manager)
	{
		twitterFriendManager = manager;
	}
	
	/// <summary>
	/// The argument is ignored and no Game Center friends are followed.
	/// </summary>
	public void SetGameCenterFriendManager(Drasania.Net.DummyFriendManager manager)
	{
	}
	
	/// <summary>
	/// Friends known to the current manager count as followed even before a batch for them has been
	/// accepted.
	/// </summary>
	public bool IsFollowingFacebookUser(string facebookId)
	{
		if(followedFacebookUsers.Contains(facebookId)) {
			return true;
		}
		
		// We might have a newer list from the manager.
		if(facebookFriendManager != null && facebookFriendManager.IsFriend(facebookId)) {
			return true;
		}
		return false;
	}
	
	public bool IsFollowingTwitterUser(string twitterId)
	{
		if(followedTwitterUsers.Contains(twitterId)) {
			return true;
		}
		
		// We might have a newer list from the manager.
		if(twitterFriendManager != null && twitterFriendManager.IsFriend(twitterId)) {
			return true;
		}
		return false;
	}
	
	public string GetFacebookName(string facebookId)
	{
		return facebookFriendManager == null ? null : facebookFriendManager.GetFriendName(facebookId);
	}
	
	public string GetTwitterHandle(string twitterId)
	{
		return twitterFriendManager == null ? null : twitterFriendManager.GetFriendName(twitterId);
	}
	
	void UpdateFacebookFollowing()
	{
		facebookBatch.Clear();
		
		var list = facebookFriendManager.GetFriendIds();
		// A null list leaves the batch empty.
		if(list == null) {
			return;
		}
		
		// Takes up to MaxBatch ids that aren't followed yet, in friend-list order. For example,
		// with 50 friends of whom the first 10 are followed, this batch holds friends 11 to 40.
		// Once that batch is accepted, the next pass holds the remaining 10.
		for(int i = 0; i < list.Count && facebookBatch.Count < MaxBatch; i++) {
			string id = list[i];
			if(followedFacebookUsers.Contains(id)) {
				continue;
			}
			facebookBatch.Add(id);
		}
	}
	
	void UpdateTwitterFollowing()
	{
		twitterBatch.Clear();
		
		var list = twitterFriendManager.GetFriendIds();
		if(list == null) {
			return;
		}
		
		for(int i = 0; i < list.Count && twitterBatch.Count < MaxBatch; i++) {
			string id = list[i];
			if(followedTwitterUsers.Contains(id)) {
				continue;
			}
			twitterBatch.Add(id);
		}
	}
	
	void SendBatch()
	{
		// Reuses an existing client. If no authenticated client can be made, nothing is sent and
		// completion stays false, so the next Poll rebuilds the batches and tries again.
		client = client ?? MonoSingleton<TurboNet>.instance.InstantiateAuthenticatedClient(user);
		if(client == null) {
			return;
		}
		
		// Stamped at send time, so both the retry delay and DidFriendListChange measure from this
		// request.
		lastUpdateTime = DateTime.UtcNow;
		
		var d = new Dictionary<string, object>();
		d["facebookIds"] = facebookBatch;
		d["twitterIds"] = twitterBatch;
		
		UnityEngine.Debug.Log("Follow " + facebookBatch.Count + " Facebook and " + twitterBatch.Count + " Twitter friends.");
		
		client.SendRequest("setfollowing", d, delegate(IDictionary<string, object> responseData, bool success, Drasania.Net.ResponseStatus status) {
			// Clearing the client first lets Poll and UpdateFollowingNow start another request.
			client = null;
			if(success) {
				try {
					// Ensure proper format of the response.
					responseData.GetRequiredValue<List<object>>("processedUsers");
					
					// We could theoretically compare the list of added users with the current batch,
					// and readd ids if we were different. Not sure that is necessary though since batches
					// will be refreshed every time we start.
					for(int i = 0; i < facebookBatch.Count; i++) {
						// Every id sent is marked followed, not only those listed in
						// processedUsers. A response without a processedUsers list throws and
						// counts as a failure.
						followedFacebookUsers.Add(facebookBatch[i]);
					}
					for(int i = 0; i < twitterBatch.Count; i++) {
						followedTwitterUsers.Add(twitterBatch[i]);
					}
				} catch(Exception e) {
					UnityEngine.Debug.LogException(e);
					UnityEngine.Debug.LogError("Failed to read response from \"setfollowing\":\n" + JSON.Serialize(responseData));
					success = false;
				}
				
				if(success) {
					Save();
				}
			}
			
			// A failure leaves both sets unchanged, and Poll then waits RetrySeconds before
			// rebuilding the batches.
			_lastRequestFailed = !success;
			twitterBatch.Clear();
			facebookBatch.Clear();
		});
	}
	
	public void Save()
	{
		// Errors are only logged. The sets stay in memory, and the whole set is written again
		// after the next successful batch.
		try {
			var facebookUsersList = followedFacebookUsers.ToList();
			var twitterUsersList = followedTwitterUsers.ToList();
			
			var d = new Dictionary<string, object>();
			d["followed facebook users"] = facebookUsersList;
			d["followed twitter users"] = twitterUsersList;
			
			string dirPath = Path.GetDirectoryName(savePath);
			Directory.CreateDirectory(dirPath);
			JSON.SaveToFile(savePath, d);
		} catch(Exception e) {
			UnityEngine.Debug.LogError("Could not save FollowManager: " + e);
		}
	}
	
	void Load()
	{
		try {
			// With no file, both sets start empty. A read or cast error is logged, and the sets
			// keep whatever was added before it; for example, the Facebook ids survive if only the
			// Twitter list is bad.
			if(!File.Exists(savePath)) {
				return;
			}
			
			var data = JSON.LoadFromFile(savePath);
			var facebookUsersList = data.GetRequiredValue<List<object>>("followed facebook users");
			var twitterUsersList = data.GetRequiredValue<List<object>>("followed twitter users");
			for(int i = 0; i < facebookUsersList.Count; i++) {
				string user = (string)facebookUsersList[i];
				followedFacebookUsers.Add(user);
			}
			
			for(int i = 0; i < twitterUsersList.Count; i++) {
				string user = (string)twitterUsersList[i];
				followedTwitterUsers.Add(user);
			}
		} catch(Exception e) {
			UnityEngine.Debug.LogException(e);
			UnityEngine.Debug.LogError("Couldn't load follow manager from " + savePath);
		}
	}
	
	public void Poll()
	{
		// Checks run in priority order: an in-flight request, a failed request waiting to retry,
		// unfinished friends, then a changed friend list.
		if(client != null) {
			client.Poll();
		}
		else if(_lastRequestFailed) {
			if(!TimeUtil.IsUpToDate(DateTime.UtcNow, lastUpdateTime, RetrySeconds)) {
				UpdateFollowingNow();
			}
		}
		else if(!_allFollowingsCompleted) {
			UpdateFollowingNow();
		}
		else if(DidFriendListChange()) {
			UpdateFollowingNow();
		}
	}
	
	bool DidFriendListChange()
	{
		DateTime now = DateTime.UtcNow;
		
		bool updatedFacebook = false;
		if(facebookFriendManager != null && facebookFriendManager.IsFriendListComplete()) {
			// A network counts as changed only when its manager is ready and its list was updated
			// after lastUpdateTime. A lastUpdateTime later than now also counts, so a future stamp
			// can't block updates.
			if(facebookFriendManager.friendsLastUpdated > lastUpdateTime ||
					lastUpdateTime > now) {
				updatedFacebook = true;
			}
		}
		
		bool updatedTwitter = false;
		// For Twitter, ready means not updating, matching UpdateFollowingNow.
		if(twitterFriendManager != null && !twitterFriendManager.IsUpdatingFriendList()) {
			if(twitterFriendManager.friendsLastUpdated > lastUpdateTime ||
					lastUpdateTime > now) {
				updatedTwitter = true;
			}
		}
		
		return updatedFacebook || updatedTwitter;
	}
	
	public void UpdateFollowingNow()
	{
		// Returns while a request is outstanding, so calling this every frame sends nothing extra.
		if(client != null) {
			return;
		}
		
		// Starts as complete, and a manager whose list isn't ready or any non-empty batch clears
		// it. Example: a ready Facebook manager whose friends are all followed, with no Twitter
		// manager, leaves it true and restarts the timer.
		_allFollowingsCompleted = true;
		
		// Prepare Facebook batch.
		if(facebookFriendManager != null) {
			if(facebookFriendManager.IsFriendListComplete()) {
				UpdateFacebookFollowing();
			} else {
				_allFollowingsCompleted = false;
			}
		}
		
		// Prepare Twitter batch.
		if(twitterFriendManager != null) {
			if(!twitterFriendManager.IsUpdatingFriendList()) {
				UpdateTwitterFollowing();
			} else {
				_allFollowingsCompleted = false;
			}
		}
		
		// Send batch.
		if(facebookBatch.Any() || twitterBatch.Any()) {
			_allFollowingsCompleted = false;
			SendBatch();
		}
		
		// Restart timer after all friends are done.
		if(_allFollowingsCompleted) {
			lastUpdateTime = DateTime.UtcNow;
		}
	}
	
	/**
	 * Optionally updates name with the missing name from the specified credentials.
	 * 
	 * Returns true if we're following the facebook/twitter user.
	 */
	public bool SetRealNameIfFriend(string facebookId, string twitterId, string twitterHandle, ref string name)
	{
		string realName = null;
		bool isFriend = false;
		
		// Name provided by Facebook, if friends.
		if(facebookId != null && IsFollowingFacebookUser(facebookId)) {
			isFriend = true;
			realName = GetFacebookName(facebookId);
		}
		
		// Name provided by Twitter, if friends.
		if(realName == null && twitterId != null && IsFollowingTwitterUser(twitterId)) {
			isFriend = true;
			// A handle from the live Twitter manager wins over the one passed in, and a Facebook
			// name, checked first, wins over both.
			twitterHandle = GetTwitterHandle(twitterId) ?? twitterHandle;
			if(twitterHandle != null) {
				realName = "@" + twitterHandle;
			}
		}
		
		// A non-friend always gets a null name, and a friend with no name found keeps the name
		// passed in. Example: only twitterId is followed, the manager knows no handle, and
		// twitterHandle is "rider"; this gives "@rider" and returns true.
		name = isFriend ? (realName ?? name) : null;
		return isFriend;
	}
}
