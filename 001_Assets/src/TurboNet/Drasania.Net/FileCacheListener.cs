using System;

namespace Drasania.Net
{
	/// <summary>
	/// Hears how a file cache refresh ended. Polling the listener polls the cache it waits for.
	/// </summary>
	public class FileCacheListener :
		Pollable
	{
		public delegate void Callback (FileCacheFileStatus fileStatus, FileCacheStatus status, String errorMessage);

		internal readonly Callback callback;

		internal Pollable cache;

		public FileCacheListener (Callback callback)
		{
			this.callback = callback;
		}

		public void Poll ()
		{
			if (cache != null) {
				cache.Poll ();
			}
		}
	}
}
