using System;
using System.Collections.Generic;

public static class HTTPUtil
{
	/// <summary>
	/// Reads "a=1&amp;b=2" (a leading or inner '?' also separates pairs) into a dictionary;
	/// a pair without a value gives its key an empty value.
	/// </summary>
	public static Dictionary<string, string> ParseQueryString(string queryString)
	{
		var result = new Dictionary<string, string>();
		if (queryString == null)
		{
			return result;
		}
		foreach (string pair in queryString.Split(new[] { '&', '?' }, StringSplitOptions.RemoveEmptyEntries))
		{
			string[] tokens = pair.Split(new[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
			if (tokens.Length > 0)
			{
				result[Uri.UnescapeDataString(tokens[0])] = tokens.Length > 1 ? Uri.UnescapeDataString(tokens[1]) : string.Empty;
			}
		}
		return result;
	}
}
