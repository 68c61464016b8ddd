using System;

namespace Drasania.Net
{
	/// <summary>
	/// Hears how a file cache refresh ended. Polling the listener polls the cache it waits for, then calls back with
	/// the outcome it heard.
	/// </summary>
	public class FileCacheListener :
		Pollable
	{
		public delegate void Callback (FileCacheFileStatus fileStatus, FileCacheStatus status, String errorMessage);

		readonly Callback callback;

		internal Pollable cache;

		Action outcome;

		public FileCacheListener (Callback callback)
		{
			this.callback = callback;
		}

		public void Poll ()
		{
			if (cache != null) {
				cache.Poll ();
			}
			if (outcome != null) {
				var heard = outcome;
				outcome = null;
				heard ();
			}
		}

		internal void Hear (FileCacheFileStatus fileStatus, FileCacheStatus status, String errorMessage)
		{
			outcome = () => callback (fileStatus, status, errorMessage);
		}
	}
}
