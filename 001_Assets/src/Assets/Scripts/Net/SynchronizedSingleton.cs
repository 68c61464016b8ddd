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

	/// <summary>Where the data is saved on this device.</summary>
	protected abstract string saveFilePath { get; }

	/// <summary>Takes in the save file when there is one; a file that fails is logged as what failed.</summary>
	protected void LoadEncrypted(string what)
	{
		try
		{
			if (File.Exists(saveFilePath))
			{
				((T)this).FromDictionary(ZipUtil.LoadJSONEncrypted(saveFilePath));
			}
		}
		catch (Exception e)
		{
			Debug.LogError("Failed to load " + what + ".");
			Debug.LogException(e);
		}
	}

	public void Save()
	{
		ZipUtil.SaveJSONEncrypted(((T)this).AsDictionary(), saveFilePath);
	}

	/// <summary>Deletes the save file and this instance: the next instance starts empty.</summary>
	public void Wipe()
	{
		if (File.Exists(saveFilePath))
		{
			File.Delete(saveFilePath);
		}
		DestroyImmediate(gameObject);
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
