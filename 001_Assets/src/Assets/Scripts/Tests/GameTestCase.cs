using System;
using System.IO;
using Drasania.Net;
using SharpUnit;
using UnityEngine;

/// <summary>
/// A test of the running game: it starts from a fresh engine, with the purchases in the test's data folder, and
/// deletes that folder (and stops the server stand-in it started) when done.
/// </summary>
public abstract class GameTestCase : TestCase
{
	protected TurboNetServer.Server server;
	string savedTurbonetUrl;

	public override void SetUp()
	{
		EngineHost.Reset();
		// The purchases are kept in the test's data folder.
		Purchases.SetSaveFilePath(null);
	}

	public override void TearDown()
	{
		EngineHost.Reset();
		// Only set once StartServer ran. The saved URL is put back and the server is stopped.
		if (server != null)
		{
			Environment.SetEnvironmentVariable("TURBONET_URL", savedTurbonetUrl);
			server.Stop();
		}
		// Runs after the reset, so nothing in the game is still writing to the folder.
		Directory.Delete(Paths.DocumentsPath, true);
	}

	/// <summary>Starts a TurboNet server stand-in and points the game (TURBONET_URL) at it until TearDown.</summary>
	protected void StartServer()
	{
		server = new TurboNetServer.Server();
		// Port 0 lets the system pick a free port, which is read back through server.port.
		server.Start(0);
		// Saved before it is overwritten so that TearDown can restore it.
		savedTurbonetUrl = Environment.GetEnvironmentVariable("TURBONET_URL");
		Environment.SetEnvironmentVariable("TURBONET_URL", "http://127.0.0.1:" + server.port + "/turbonet");
	}

	/// <summary>Logs in to the server stand-in as a Google Play player and connects the game to that user.</summary>
	protected static User LogIn(string playerId)
	{
		User user = null;
		var login = new IdProviderLogin<GooglePlayCredentials>("login/googleplay", "madskillsmotocross2", Game.version, "android",
			new GooglePlayCredentials(playerId, "Rider"), u => user = u, (status, message) => { });
		// At most 200 polls of 20 ms, about 4 s, waiting for the login answer.
		for (int i = 0; i < 200 && user == null; i++)
		{
			System.Threading.Thread.Sleep(20);
			login.Poll();
		}
		MonoSingleton<TurboNet>.instance.ConnectUser(user);
		return user;
	}

	/// <summary>Runs frames while real time passes (network answers arrive) until done, for at most 4 s.</summary>
	protected static void FramesUntil(Func<bool> done)
	{
		for (int i = 0; i < 200 && !done(); i++)
		{
			System.Threading.Thread.Sleep(20);
			EngineHost.RunFrame();
		}
	}

	/// <summary>
	/// Runs frames without sleeping, so only network answers that have already arrived are handled.
	/// </summary>
	protected static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineHost.RunFrame();
		}
	}
}
