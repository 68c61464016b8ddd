// Stand-in for Prime31's Facebook plug-in for Android (FacebookAndroid, FacebookManager, P31Error): the
// Facebook sign-in. Login succeeds as the account the setting FACEBOOK_ACCOUNT names (default "100001"),
// or fails when it is "none"; like the native side, the answer reaches FacebookManager's events a frame later.
// The session's access token is "fb-<account>", which the server stand-in's Graph API accepts.
// As the device's plug-in does, the session outlives the run: its account is kept in a file of the player's folder.
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Prime31
{
	public class P31Error
	{
		public string message { get; set; }
		public Dictionary<string, object> userInfo { get; set; }

		public override string ToString() { return message; }
	}
}

public static class FacebookAndroid
{
	static string sessionFile { get { return Path.Combine(Application.persistentDataPath, "FacebookAndroidSession.txt"); } }

	static string sessionAccount
	{
		get { return File.Exists(sessionFile) ? File.ReadAllText(sessionFile) : null; }
		set { if (value == null) File.Delete(sessionFile); else File.WriteAllText(sessionFile, value); }
	}

	public static void init(bool debugLoggingEnabled = false)
	{
		if (debugLoggingEnabled) Debug.Log("FacebookAndroid: initialised");
	}

	public static void login()
	{
		string account = Environment.GetEnvironmentVariable("FACEBOOK_ACCOUNT");
		if (string.IsNullOrEmpty(account)) account = "100001";
		FacebookManager.Answer(() =>
		{
			if (account == "none")
			{
				FacebookManager.RaiseLoginFailed(new Prime31.P31Error { message = "Login failed: no Facebook account on this device" });
			}
			else
			{
				sessionAccount = account;
				FacebookManager.RaiseSessionOpened();
			}
		});
	}

	public static void logout() { sessionAccount = null; }

	public static bool isSessionValid() { return sessionAccount != null; }

	public static string getAccessToken() { return sessionAccount != null ? "fb-" + sessionAccount : null; }
}

// The object the native plug-in sends its answers to; made when the first answer is due.
public class FacebookManager : MonoBehaviour
{
	public static event Action sessionOpenedEvent;
	public static event Action<Prime31.P31Error> loginFailedEvent;

	static FacebookManager instance;
	static readonly List<Action> pending = new List<Action>();

	internal static void Answer(Action answer)
	{
		pending.Add(answer);
		if (!instance)
		{
			var go = new GameObject("FacebookManager");
			DontDestroyOnLoad(go);
			instance = go.AddComponent<FacebookManager>();
		}
	}

	internal static void RaiseSessionOpened() { if (sessionOpenedEvent != null) sessionOpenedEvent(); }

	internal static void RaiseLoginFailed(Prime31.P31Error error) { if (loginFailedEvent != null) loginFailedEvent(error); }

	void Update()
	{
		var answers = new List<Action>(pending);
		pending.Clear();
		foreach (Action answer in answers) answer();
	}
}
