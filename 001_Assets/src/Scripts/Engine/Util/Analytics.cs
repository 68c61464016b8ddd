using System.Text.RegularExpressions;
using UnityEngine;

/// <summary>The game's analytics session object; names reported to it are lower-case words joined by '_'.</summary>
public class Analytics : MonoSingleton<Analytics>
{
	public static string ToAnalyticsName(string name)
	{
		return Regex.Replace(name.Trim().ToLowerInvariant(), "[^a-z0-9]+", "_");
	}
}
