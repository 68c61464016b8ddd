/*
 * Formats a list for logs as bracketed, comma-separated items, writing null items and a null list
 * as "null".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Drasania.Net
{
	public static class ArrayUtil
	{
		/// <summary>"[a, b, c]", or "null".</summary>
		public static String ToString<T> (IList<T> list)
		{
			return list == null ? "null" : "[" + String.Join (", ", list.Select (item => item == null ? "null" : item.ToString ()).ToArray ()) + "]";
		}
	}
}
