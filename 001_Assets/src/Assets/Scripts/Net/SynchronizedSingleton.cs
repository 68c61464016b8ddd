using System;
using System.IO;
using Drasania.Net;
using UnityEngine;

/// <summary>
/// A MonoSingleton whose data is synchronized with the TurboNet cloud and saved encrypted on this device; it
/// leaves the Synchronizer when destroyed.
/// </summary>
public abstract class SynchronizedSingleton<T> : MonoSingleton<T> where T : SynchronizedSingleton<T>, Synchronizable
{
	/// <summary>The path of the save file of that name under Paths.DocumentsPath.</summary>
	protected static string GetProgressFilePath(string fileName)
	{
		return Path.Combine(Path.Combine(Paths.DocumentsPath, "Progress"), fileName);
	}

	/// <summary>Takes in the encrypted save file at path when there is one; a file that fails is logged as what failed.</summary>
	protected void LoadEncrypted(string path, string what)
	{
		try
		{
			if (File.Exists(path))
			{
				((T)this).FromDictionary(ZipUtil.LoadJSONEncrypted(path));
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to load " + what + ".");
			Debug.LogException(e);
		}
	}

	protected override void OnDestroy()
	{
		if (MonoSingleton<Synchronizer>.hasInstance)
		{
			MonoSingleton<Synchronizer>.instance.RemoveSynchronizeable((T)this);
		}
		base.OnDestroy();
	}
}
