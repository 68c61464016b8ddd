/*
 * Both downloads go through Send, which builds a new request handler for each request and so
 * replaces the one before it. Poll drives only that latest handler, and progress reads its state.
 * When the answer comes, a success hands the payload to the caller, either as a description
 * dictionary or as a zip written to disk, and a failure hands on the server's error message.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Drasania.Net;

/// <summary>
/// Fetches downloadable tracks from the TurboNet server: a division's description ("gettrackdescriptions")
/// and a track's data ("gettrack", the zip in base64, kept in Paths.DownloadedTracksPath).
/// </summary>
public class TrackDownloader : Pollable
{
	private TNRequestHandler requestHandler;

	private bool isWaiting;

	/// <summary>How far the current request has come: 1 once it is answered.</summary>
	public float progress
	{
		// Reads 0 before any request and while one is waiting, and 1 once it is answered, whether
		// it succeeded or failed.
		get { return requestHandler != null && !isWaiting ? 1f : 0f; }
	}

	public void DownloadTrackDescriptions(string divisionFilename, Action<MutableDictionary> onSuccess, Action<string> onFailed)
	{
		Send("gettrackdescriptions", new Dictionary<string, object> { { "division", divisionFilename } }, (IDictionary<string, object> responseData) =>
		{
			onSuccess(new MutableDictionary(responseData.GetRequiredValue<Dictionary<string, object>>("description")));
		}, onFailed);
	}

	public void DownloadTrack(TrackDescriptor track, Action onSuccess, Action<string> onFailed)
	{
		Send("gettrack", new Dictionary<string, object> { { "filename", track.filename } }, (IDictionary<string, object> responseData) =>
		{
			// Creating the folder first lets the first download's write succeed; the call does
			// nothing when the folder already exists.
			Directory.CreateDirectory(Paths.DownloadedTracksPath);
			File.WriteAllBytes(track.pathRemoteContent, Convert.FromBase64String(responseData.GetRequiredValue<string>("track")));
			track.isDownloadableTrack = true;
			onSuccess();
		}, onFailed);
	}

	private void Send(string servlet, Dictionary<string, object> data, Action<IDictionary<string, object>> onAnswer, Action<string> onFailed)
	{
		TurboNet turboNet = MonoSingleton<TurboNet>.instance;
		requestHandler = new TNRequestHandler(turboNet.game, turboNet.gameVersion, turboNet.platform, "0.6", null, null);
		// Set before sending and cleared first in the callback, so progress stays at 0 until the
		// answer and then turns to 1 in both outcomes.
		isWaiting = true;
		requestHandler.SendRequest(servlet, data, (IDictionary<string, object> responseData, bool success, ResponseStatus status) =>
		{
			isWaiting = false;
			if (success)
			{
				onAnswer(responseData);
			}
			else
			{
				// A failure that carries no errorMessage still reaches onFailed, with this fixed
				// text.
				onFailed(responseData.GetValue<string>("errorMessage", "MISSING ERROR MESSAGE!"));
			}
		});
	}

	public void Poll()
	{
		if (requestHandler != null)
		{
			requestHandler.Poll();
		}
	}
}
