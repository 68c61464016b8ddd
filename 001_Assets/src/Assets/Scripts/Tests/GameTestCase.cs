using System;
using System.IO;
using SharpUnit;
using UnityEngine;

/// <summary>
/// A test of the running game: it starts from a fresh engine, with the purchases in the test's data folder, and
/// deletes that folder (and stops the server stand-in it started) when done.
/// </summary>
public abstract class GameTestCase : TestCase
{
	TurboNetServer.Server server;
	string turbonetUrl;

	public override void SetUp()
	{
		EngineHost.Reset();
		// The purchases are kept in the test's data folder.
		Purchases.SetSaveFilePath(null);
	}

	public override void TearDown()
	{
		EngineHost.Reset();
		if (server != null)
		{
			Environment.SetEnvironmentVariable("TURBONET_URL", turbonetUrl);
			server.Stop();
		}
		Directory.Delete(Paths.DocumentsPath, true);
	}

	/// <summary>Starts a TurboNet server stand-in and points the game (TURBONET_URL) at it until TearDown.</summary>
	protected void StartServer()
	{
		server = new TurboNetServer.Server();
		server.Start(0);
		turbonetUrl = Environment.GetEnvironmentVariable("TURBONET_URL");
		Environment.SetEnvironmentVariable("TURBONET_URL", "http://127.0.0.1:" + server.port + "/turbonet");
	}

	protected static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineHost.RunFrame();
		}
	}
}
