using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>
/// Where the game reads its shipped content and keeps its own files.
/// </summary>
public static class Paths
{
	/// <summary>The content shipped with the game (tracks, menus, data files).</summary>
	public static string AppContentDataPath { get { return Application.streamingAssetsPath; } }

	/// <summary>The player's own files.</summary>
	public static string DocumentsPath { get { return Application.persistentDataPath; } }

	public static string SocialPicturesPath
	{
		get
		{
			string directory = Combine(Application.persistentDataPath, "SocialPictures");
			Directory.CreateDirectory(directory);
			return directory;
		}
	}

	/// <summary>The downloaded tracks and their descriptions (the folder is made when asked for).</summary>
	public static string DownloadedTracksPath { get { return Directory.CreateDirectory(Combine(Application.persistentDataPath, "DownloadedTracks")).FullName; } }

	public static string Combine(params string[] parts)
	{
		return Path.Combine(parts);
	}

	/// <summary>The name without the characters a file name may not hold on any platform.</summary>
	public static string RemoveInvalidCharacters(string filename)
	{
		const string invalid = "\\/:*?\"<>|";
		return new string(filename.Where(c => c >= ' ' && invalid.IndexOf(c) < 0).ToArray());
	}

	/// <summary>Creates an empty file in a temporary folder and returns its path.</summary>
	public static string CreateTempFile()
	{
		string directory = Combine(Application.temporaryCachePath, "Temp");
		Directory.CreateDirectory(directory);
		string path = Combine(directory, System.Guid.NewGuid().ToString("N") + ".tmp");
		File.WriteAllBytes(path, new byte[0]);
		return path;
	}
}
