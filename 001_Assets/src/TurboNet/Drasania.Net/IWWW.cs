using System;
using System.Collections.Generic;

namespace Drasania.Net
{
	/// <summary>
	/// One HTTP request in flight, as HTTPRequestHandler sees it: real (RealWWW) or set by a test (TestingWWW).
	/// Implementations have a constructor (String url, IDictionary&lt;String, object&gt; form); a null form means GET.
	/// </summary>
	public interface IWWW
	{
		String url { get; }

		String text { get; }

		byte[] bytes { get; }

		String error { get; }

		Boolean isDone { get; }

		Dictionary<String, String> responseHeaders { get; }
	}
}
