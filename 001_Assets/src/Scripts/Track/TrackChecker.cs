/*
 * Makes sure a division's track descriptions and track files are present and current before the
 * caller goes on. Descriptions are cached per division as a JSON entry in a shared zip and stay
 * fresh for 24 hours. A stale cache is used at once while a new copy downloads in the background
 * and is stored under a "replace" key. The next check swaps that copy in, compares track versions
 * and drops outdated downloads. Missing track files are then offered in a download popup, or
 * onSuccess runs directly, and Poll must be called regularly to drive the active downloader.
 */
using UnityEngine;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using Drasania.Net;

public class TrackChecker : Pollable
{
	/// <summary>
	/// Replaced by each description download and set to null when the loading popup's callback
	/// fires, after which Poll does nothing.
	/// </summary>
	private TrackDownloader downloader = new TrackDownloader();

	public void CheckDivision(DivisionDescriptor division, Action onSuccess, Action<string> onFailed, Action onCancel)
	{
		// One zip holds the cached JSON of every division, each stored under its own filename.json
		// entry.
		string divisionJsonCachePath = Paths.Combine(Paths.DownloadedTracksPath, "descriptions.zip");

		MutableDictionary cache = null;

		if (File.Exists(divisionJsonCachePath))
		{
			using (var memoryStream = new MemoryStream())
			{
				using (FileStream fs = File.OpenRead(divisionJsonCachePath))
				{
					ZipUtil.UnpackFile(division.filename + ".json", fs, memoryStream);
				}

				// Rewinds so that parsing starts at the unpacked bytes rather than at the end of
				// the stream.
				memoryStream.Seek(0, SeekOrigin.Begin);

				try
				{
					cache = new MutableDictionary(memoryStream);
				}
				catch (Exception ex)
				{
					// A parse failure is only logged, so cache stays null and the code below
					// downloads behind the loading popup as if no cache existed.
					Debug.LogException(ex);
				}
			}
		}
		bool isCacheValid = true;
		// Check the timed if the cache exists
		if (cache != null)
		{
			// A missing timestamp reads as 0 ticks, which is year 1, so it fails the 24-hour check
			// and forces a download. A time ahead of now is also treated as stale.
			long ticks = cache["timestamp"].WithDefault(0L);
			var cacheTime = new DateTime(ticks);
			if(DateTime.UtcNow < cacheTime ){
				isCacheValid = false;
			} else if(cacheTime.AddHours(24) < DateTime.UtcNow){
				isCacheValid = false;
			}
		}
		bool hasCache = (cache != null);
		if (hasCache && isCacheValid)
		{
			// A replace entry is a newer description that an earlier background download saved
			// while this stale cache was in use.
			bool hasNewData = cache.HasKey("replace");

			if (hasNewData)
			{
				UnityEngine.Debug.Log("Replacing Descriptions");
				var replacementCache = (MutableDictionary)cache["replace"];
				// Restamping makes the replacement fresh for another 24 hours, and because the
				// replacement has no replace key of its own, the swap happens only once.
				replacementCache["timestamp"] = (MutableDictionary.Wrapper_DoNotUseDirectly)DateTime.UtcNow.Ticks;

				SaveDict(replacementCache, division.filename + ".json", divisionJsonCachePath);
				cache = replacementCache;

				var newList = new List<TrackDescriptor>();

				// Must run before LoadFromDictionary, because it compares the tracks still loaded
				// from the old description with the versions in the new one.
				newList = GetTracksWithMismatchingVersions(replacementCache, division, newList);

				division.LoadFromDictionary(cache);
				division.LoadProgress();

				// Appends tracks whose files are absent, including those just deleted for a
				// version change, and skips any filename already in the list.
				newList = GetTracksWithMissingData(division, newList);

				DownloadIfNeeded(newList, onSuccess, onCancel);
			}
			else
			{
				DownloadMissingData(division, onSuccess, onCancel);
			}
		}
		else
		{
			// Only a first-time load blocks behind a popup; with a stale cache the user carries on
			// at once.
			if( !hasCache )
			ActivityPopup.Show("加载中...", (ActivityPopup p) =>
			{
				downloader = null;
			});

			Debug.Log("Downloading Descriptions (hasCache: " + hasCache + ")");

			downloader = new TrackDownloader();

			downloader.DownloadTrackDescriptions(division.filename, (MutableDictionary dict) =>
			{
				// With no cache, the new description is applied right away and then saved with a
				// timestamp.
				if (!hasCache)
				{
					MonoSingleton<PopupSystem>.instance.Pop(null);
					division.LoadFromDictionary(dict);
					division.LoadProgress();
					DownloadMissingData(division, onSuccess, onCancel);

					dict["timestamp"] = (MutableDictionary.Wrapper_DoNotUseDirectly)DateTime.UtcNow.Ticks;
					SaveDict(dict, division.filename + ".json", divisionJsonCachePath);
				}
				else
				{
					// With a stale cache nothing is applied now: the download is stored under
					// replace and the cache is restamped, so the next check swaps it in without
					// downloading again.
					cache["timestamp"] = (MutableDictionary.Wrapper_DoNotUseDirectly)DateTime.UtcNow.Ticks;
					cache["replace"] = (MutableDictionary.Wrapper_DoNotUseDirectly)dict;
					SaveDict(cache, division.filename + ".json", divisionJsonCachePath);
				}
			}, (string msg) =>
			{
				Debug.LogError(msg);
				// onFailed is called only when there was no cache; otherwise the stale data
				// already in use stands.
				if (!hasCache)
				{
					MonoSingleton<PopupSystem>.instance.Pop(null);
					if (onFailed != null)
						onFailed(msg);
				}
			});

			if (hasCache)
			{
				// Runs right after the download starts, not in its callback, so the stale division
				// data is checked for missing files straight away.
				DownloadMissingData(division, onSuccess, onCancel);
			}
		}
	}

	/// <summary>
	/// Serialises the dictionary to JSON and packs it as the named entry into the zip at path,
	/// creating the file if it is absent.
	/// </summary>
	private void SaveDict(MutableDictionary dict, string filename, string path)
	{
		using (FileStream fs = File.Open(path, FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.ReadWrite))
		{
			using (var memoryStream = new MemoryStream())
			{
				JSON.SaveToStream(memoryStream, dict.hashtable);
				memoryStream.Seek(0, SeekOrigin.Begin);
				ZipUtil.PackFile(filename, memoryStream, fs);
			}
		}
	}

	/// <summary>
	/// Adds each track with no data file that the list does not already hold by filename, and
	/// returns the list, or a new one when null is passed.
	/// </summary>
	private List<TrackDescriptor> GetTracksWithMissingData(DivisionDescriptor division, List<TrackDescriptor> list = null)
	{
		list = list ?? new List<TrackDescriptor>();

		foreach (var track in division.tracks)
		{
			if (list.Any(t => t.filename == track.filename))
				continue;

			if (!track.hasTrackData)
			{
				list.Add(track);
			}
		}
		return list;
	}

	/// <summary>
	/// Collects tracks that have data but whose version differs from the new description; tracks
	/// missing from the new list are left alone, and a missing version reads as 0.
	/// </summary>
	private List<TrackDescriptor> GetTracksWithMismatchingVersions(MutableDictionary newDivisionDict, 
	                                                               DivisionDescriptor division,
	                                                               List<TrackDescriptor> list = null)
	{
		list = list ?? new List<TrackDescriptor>();
		MutableDictionary newTrackList = (MutableDictionary)newDivisionDict["tracks"];

		foreach (var track in division.tracks)
		{
			if (list.Any(t => t.filename == track.filename))
				continue;

			if (track.hasTrackData)
			{
				MutableDictionary trackDict = (MutableDictionary)newTrackList[track.filename];

				if (trackDict == null)
					continue;

				int version = trackDict["version"].WithDefault(0);

				if (track.version != version)
				{
					list.Add(track);

					// Only downloaded copies are deleted, which makes hasTrackData false for them;
					// bundled files stay in place.
					if (track.isDownloadableTrack)
					{
						try 
						{
							File.Delete(track.dataPath);
						}
						catch (Exception ex)
						{
							// A failed delete is only logged, and the track stays in the list.
							Debug.LogException(ex);
						}
					} 
				}
			}
		}
		return list;
	}

	/// <summary>
	/// A null or empty list calls onSuccess immediately; otherwise the popup gets the tracks and
	/// both callbacks.
	/// </summary>
	private void DownloadIfNeeded(List<TrackDescriptor> list, Action onSuccess, Action onCancel)
	{
		if (list != null && list.Count > 0)
		{
			DownloadTrackPopup.Show(list.ToArray(), onSuccess, onCancel);
		}
		else
		{
			if (onSuccess != null)
				onSuccess();
		}
	}

	private void DownloadMissingData(DivisionDescriptor division, Action onSuccess, Action onCancel)
	{
		var tracksNeedingData = new List<TrackDescriptor>();
		
		tracksNeedingData = GetTracksWithMissingData(division, tracksNeedingData);
		DownloadIfNeeded(tracksNeedingData, onSuccess, onCancel);
	}

	/// <summary>
	/// Drives the current downloader, and does nothing once the popup callback has cleared it.
	/// </summary>
	public void Poll()
	{
		if (downloader != null)
		{
			downloader.Poll();
		}
	}
}
