using System;

namespace Drasania.Net
{
	/// <summary>
	/// An item handed out at once from a cache while a fresh one is fetched: Get() gives the latest,
	/// onUpdate hears the fresh one, onFail a failed fetch. Subclasses fetch it, polled through Poll().
	/// </summary>
	public abstract class Cached<T> :
		Pollable
	{
		public delegate void CachedItemUpdatedDelegate (T item);
		public delegate void UpdateFailedDelegate (ResponseStatus status);

		public CachedItemUpdatedDelegate onUpdate;
		public UpdateFailedDelegate onFail;

		protected Boolean updated;
		protected Boolean failed;

		T item;

		protected Cached (T item)
		{
			this.item = item;
		}

		public T Get ()
		{
			return item;
		}

		protected void UpdateFinished (T item)
		{
			this.item = item;
			updated = true;
			if (onUpdate != null) {
				onUpdate (item);
			}
		}

		protected void UpdateFailed (ResponseStatus status, String errorMessage)
		{
			UnityEngine.Debug.LogWarning ("Could not update " + typeof(T).Name + ": " + status + " " + errorMessage);
			failed = true;
			if (onFail != null) {
				onFail (status);
			}
		}

		public abstract void Poll ();
	}
}
