using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The game's texts by key, read from the resource "Language" ("key = text" lines, "\n" for a line break).
/// A key without a text is shown as it is.
/// </summary>
public static class Language
{
	private static Dictionary<string, string> texts;

	public static string Get(string key)
	{
		if (texts == null)
		{
			texts = Load();
		}
		string text;
		return texts.TryGetValue(key, out text) ? text : key;
	}

	private static Dictionary<string, string> Load()
	{
		Dictionary<string, string> loaded = new Dictionary<string, string>();
		TextAsset asset = Resources.Load<TextAsset>("Language");
		foreach (string line in asset.text.Split('\n'))
		{
			int separator = line.IndexOf(" = ", StringComparison.Ordinal);
			if (line.StartsWith("#") || separator < 0)
			{
				continue;
			}
			loaded[line.Substring(0, separator)] = line.Substring(separator + 3).TrimEnd('\r').Replace("\\n", "\n");
		}
		return loaded;
	}
}
