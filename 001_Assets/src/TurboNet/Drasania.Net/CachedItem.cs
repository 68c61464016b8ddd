using System;

namespace Drasania.Net
{
	/// <summary>
	/// A value kept in a cache of server answers; a fresh answer replaces it only when it differs by value.
	/// </summary>
	public abstract class CachedItem<T>
	{
		public abstract Boolean Equals (T other);
	}
}
