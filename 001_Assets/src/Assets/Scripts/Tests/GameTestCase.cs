using System.IO;
using SharpUnit;
using UnityEngine;

/// <summary>
/// A test of the running game: it starts from a fresh engine, with the purchases in the test's data folder, and
/// deletes that folder when done.
/// </summary>
public abstract class GameTestCase : TestCase
{
	public override void SetUp()
	{
		EngineHost.Reset();
		// The purchases are kept in the test's data folder.
		Purchases.SetSaveFilePath(null);
	}

	public override void TearDown()
	{
		EngineHost.Reset();
		Directory.Delete(Paths.DocumentsPath, true);
	}

	protected static void Frames(int count)
	{
		for (int i = 0; i < count; i++)
		{
			EngineHost.RunFrame();
		}
	}
}
