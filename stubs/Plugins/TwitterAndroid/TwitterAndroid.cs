// Stand-in for the Twitter sign-in plug-in for Android (TwitterAndroid, TwitterManager) behind the game's TwitterSDK.
// Login succeeds as the account the setting TWITTER_ACCOUNT names (default "200001"), or fails when it is "none";
// like the native side, the answer reaches TwitterManager's events a frame later. The session's access token is
// "tw-<account>" (secret "tws-<account>"), which the server stand-in's Twitter API accepts. performRequest sends
// the call to the setting TWITTER_API_URL (default http://127.0.0.1:8642/twitter/1.1/) and logs the answer.
// As the device's plug-in does, the session outlives the run: its account is kept in a file of the player's folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using UnityEngine;

public static class TwitterAndroid
{
	static string sessionFile { get { return Path.Combine(Application.persistentDataPath, "TwitterAndroidSession.txt"); } }

	static string sessionAccount
	{
		get { return File.Exists(sessionFile) ? File.ReadAllText(sessionFile) : null; }
		set { if (value == null) File.Delete(sessionFile); else File.WriteAllText(sessionFile, value); }
	}
	static readonly HttpClient http = new HttpClient();

	public static void showLoginDialog()
	{
		string account = Environment.GetEnvironmentVariable("TWITTER_ACCOUNT");
		if (string.IsNullOrEmpty(account)) account = "200001";
		TwitterManager.Answer(() =>
		{
			if (account == "none")
			{
				TwitterManager.RaiseLoginFailed("Login failed: no Twitter account on this device");
			}
			else
			{
				sessionAccount = account;
				TwitterManager.RaiseLoginSucceeded(account);
			}
		});
	}

	public static void logout() { sessionAccount = null; }

	public static bool isLoggedIn() { return sessionAccount != null; }

	public static string getAccessToken() { return sessionAccount != null ? "tw-" + sessionAccount : null; }

	public static string getAccessTokenSecret() { return sessionAccount != null ? "tws-" + sessionAccount : null; }

	// path as the REST API documents it ("/1.1/friendships/create.json"); the version part is in TWITTER_API_URL.
	public static void performRequest(string methodType, string path, Dictionary<string, string> parameters)
	{
		string baseUrl = Environment.GetEnvironmentVariable("TWITTER_API_URL") ?? "http://127.0.0.1:8642/twitter/1.1/";
		path = path.TrimStart('/');
		if (path.StartsWith("1.1/")) path = path.Substring(4);
		string url = baseUrl + path + "?access_token=" + Uri.EscapeDataString(getAccessToken() ?? "");
		var form = new FormUrlEncodedContent(parameters ?? new Dictionary<string, string>());
		bool post = methodType.ToLowerInvariant() == "post";
		if (!post) url += "&" + form.ReadAsStringAsync().Result;
		var request = post ? http.PostAsync(url, form) : http.GetAsync(url);
		request.ContinueWith(t => Debug.Log("TwitterAndroid " + methodType + " " + path + ": "
			+ (t.IsFaulted ? t.Exception.GetBaseException().Message : ((int)t.Result.StatusCode).ToString())));
	}
}

// The object the native plug-in sends its answers to; made when the first answer is due.
public class TwitterManager : MonoBehaviour
{
	public static event Action<string> loginSucceededEvent;
	public static event Action<string> loginFailedEvent;

	static TwitterManager instance;
	static readonly List<Action> pending = new List<Action>();

	internal static void Answer(Action answer)
	{
		pending.Add(answer);
		if (!instance)
		{
			var go = new GameObject("TwitterManager");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<TwitterManager>();
		}
	}

	internal static void RaiseLoginSucceeded(string username) { if (loginSucceededEvent != null) loginSucceededEvent(username); }

	internal static void RaiseLoginFailed(string error) { if (loginFailedEvent != null) loginFailedEvent(error); }

	void Update()
	{
		var answers = pending.ToList();
		pending.Clear();
		foreach (Action answer in answers) answer();
	}
}
