using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;

namespace Drasania.Net
{
	/// <summary>How a refresh of a file cache ended.</summary>
	public enum FileCacheStatus
	{
		Success,
		Retrying,
		ConnectionFailed,
		Failed
	}

	/// <summary>Whether a successful refresh changed the cached file.</summary>
	public enum FileCacheFileStatus
	{
		Updated,
		Unchanged
	}

	/// <summary>
	/// A TurboNet answer kept in a JSON file, with the files it names downloaded beside it, refreshed from the
	/// server when out of date (marked so, or older than a few minutes). The listeners given to
	/// Refresh/RefreshNow hear once how that refresh ended (told when they are polled).
	/// </summary>
	public abstract class FileCache<T> :
		Pollable where T : class
	{
		const double retrySeconds = 30;
		const double maxAgeSeconds = 300;

		readonly String filePath;
		readonly List<FileCacheListener> listeners = new List<FileCacheListener> ();
		readonly Dictionary<String, WWW> downloads = new Dictionary<String, WWW> ();
		IDictionary<String, object> data;
		IDictionary<String, object> pendingData;
		T item;
		DateTime upToDateUntil = DateTime.MinValue;
		Boolean requesting;
		DateTime retryTime = DateTime.MinValue;

		protected FileCache (String filePath)
		{
			this.filePath = filePath;
			if (File.Exists (filePath)) {
				data = JSON.LoadFromFile (filePath);
				item = Parse (data);
				lastSaveTime = File.GetLastWriteTimeUtc (filePath);
			}
		}

		protected abstract TNRequestHandler requestHandler { get; }

		protected abstract String servlet { get; }

		protected abstract IDictionary<String, object> requestData { get; }

		protected abstract T Parse (IDictionary<String, object> data);

		/// <summary>The files the item needs (local path to URL).</summary>
		protected virtual IDictionary<String, String> GetFiles (T item)
		{
			return new Dictionary<String, String> ();
		}

		/// <summary>Told each new item the server sends.</summary>
		internal Action<T> onUpdated;

		public DateTime lastSaveTime { get; private set; }

		public DateTime lastRequestTime { get; private set; }

		public Boolean isUpToDate { get { return DateTime.UtcNow < upToDateUntil && !requesting; } }

		public T Get ()
		{
			return item;
		}

		public Boolean HasItem ()
		{
			return item != null;
		}

		public void MarkOutOfDate ()
		{
			upToDateUntil = DateTime.MinValue;
		}

		/// <summary>Refreshes when out of date, waiting a while after a failed attempt.</summary>
		public void Refresh (FileCacheListener listener)
		{
			Listen (listener);
			if (!isUpToDate && !requesting && DateTime.UtcNow >= retryTime) {
				Request ();
			}
		}

		/// <summary>Asks the server at once.</summary>
		public void RefreshNow (FileCacheListener listener)
		{
			Listen (listener);
			if (!requesting) {
				Request ();
			}
		}

		public virtual void Poll ()
		{
			if (requesting) {
				requestHandler.Poll ();
			}
			if (pendingData != null && PollDownloads ()) {
				Finish ();
			}
		}

		void Listen (FileCacheListener listener)
		{
			if (listener != null) {
				listener.cache = this;
				if (!listeners.Contains (listener)) {
					listeners.Add (listener);
				}
			}
		}

		void Request ()
		{
			requesting = true;
			lastRequestTime = DateTime.UtcNow;
			requestHandler.SendRequest (servlet, requestData, delegate(IDictionary<String, object> responseData, Boolean success, ResponseStatus status) {
				if (!success) {
					Fail (status == ResponseStatus.WWW_ERROR ? FileCacheStatus.ConnectionFailed : FileCacheStatus.Failed, responseData.GetValue<String> ("errorMessage", status.ToString ()));
					return;
				}
				pendingData = responseData;
				foreach (var file in GetFiles (Parse (responseData))) {
					if (!File.Exists (file.Key) && !downloads.ContainsKey (file.Key)) {
						downloads [file.Key] = new WWW (file.Value);
					}
				}
			});
		}

		/// <summary>True when every download is over; a failed one fails the refresh.</summary>
		Boolean PollDownloads ()
		{
			foreach (var download in downloads.Values) {
				if (!download.isDone) {
					return false;
				}
			}
			foreach (var download in downloads) {
				if (!String.IsNullOrEmpty (download.Value.error)) {
					var error = download.Value.error;
					downloads.Clear ();
					Fail (FileCacheStatus.ConnectionFailed, error);
					return false;
				}
				Directory.CreateDirectory (Path.GetDirectoryName (download.Key));
				File.WriteAllBytes (download.Key, download.Value.bytes);
			}
			downloads.Clear ();
			return true;
		}

		void Finish ()
		{
			var changed = data == null || JSON.Serialize (data) != JSON.Serialize (pendingData);
			data = pendingData;
			pendingData = null;
			requesting = false;
			upToDateUntil = DateTime.UtcNow.AddSeconds (maxAgeSeconds);
			JSON.SaveToFile (filePath, data);
			lastSaveTime = DateTime.UtcNow;
			if (changed) {
				item = Parse (data);
				if (onUpdated != null) {
					onUpdated (item);
				}
			}
			Notify (changed ? FileCacheFileStatus.Updated : FileCacheFileStatus.Unchanged, FileCacheStatus.Success, null);
		}

		void Fail (FileCacheStatus status, String errorMessage)
		{
			pendingData = null;
			requesting = false;
			retryTime = DateTime.UtcNow.AddSeconds (retrySeconds);
			Notify (FileCacheFileStatus.Unchanged, status, errorMessage);
		}

		void Notify (FileCacheFileStatus fileStatus, FileCacheStatus status, String errorMessage)
		{
			var notified = listeners.ToArray ();
			listeners.Clear ();
			foreach (var listener in notified) {
				listener.Hear (fileStatus, status, errorMessage);
			}
		}
	}
}
