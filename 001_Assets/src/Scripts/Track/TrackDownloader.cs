using System;
using System.IO;
using UnityEngine;
using Drasania.Net;

/// <summary>
/// Fetches the files of downloadable tracks from the TurboNet server, one at a time: a division's description
/// (tracks/&lt;division&gt;.json) and a track's data (tracks/&lt;track&gt;.zip, kept in Paths.DownloadedTracksPath).
/// </summary>
public class TrackDownloader : Pollable
{
	private WWW www;
	private Action<WWW> onDone;

	/// <summary>How far the current file has come: 1 once it is in (until the next Poll hands it over).</summary>
	public float progress
	{
		get { return www != null && www.isDone ? 1f : 0f; }
	}

	public void DownloadTrackDescriptions(string divisionFilename, Action<MutableDictionary> onSuccess, Action<string> onFailed)
	{
		Download(divisionFilename + ".json", (WWW done) => onSuccess(MutableDictionary.DeserializeJSON(done.text)), onFailed);
	}

	public void DownloadTrack(TrackDescriptor track, Action onSuccess, Action<string> onFailed)
	{
		Download(track.filename + ".zip", (WWW done) =>
		{
			Directory.CreateDirectory(Paths.DownloadedTracksPath);
			File.WriteAllBytes(track.pathRemoteContent, done.bytes);
			track.isDownloadableTrack = true;
			onSuccess();
		}, onFailed);
	}

	private void Download(string file, Action<WWW> onLoaded, Action<string> onFailed)
	{
		www = new WWW(TNRequestHandler.turbonetUrl + "/tracks/" + file);
		onDone = (WWW done) =>
		{
			if (!string.IsNullOrEmpty(done.error))
			{
				onFailed(done.error);
			}
			else
			{
				onLoaded(done);
			}
		};
	}

	public void Poll()
	{
		if (www != null && www.isDone && onDone != null)
		{
			WWW done = www;
			Action<WWW> callback = onDone;
			www = null;
			onDone = null;
			callback(done);
		}
	}
}
