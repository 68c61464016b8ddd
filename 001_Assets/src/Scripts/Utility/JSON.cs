using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

/// <summary>
/// The game's JSON helpers, over the MiniJSON plug-in.
/// </summary>
public static class JSON
{
	public static string Serialize(object obj)
	{
		return MiniJSON.Json.Serialize(obj);
	}

	/// <summary>Reads a JSON object; throws a FormatException when the text is not one.</summary>
	public static Dictionary<string, object> DeserializeString(string json)
	{
		var dictionary = MiniJSON.Json.Deserialize(json) as Dictionary<string, object>;
		if (dictionary == null)
		{
			throw new FormatException("Not a JSON object: " + json);
		}
		return dictionary;
	}

	public static void SaveToFile(string path, object obj)
	{
		string directory = Path.GetDirectoryName(path);
		if (!string.IsNullOrEmpty(directory))
		{
			Directory.CreateDirectory(directory);
		}
		File.WriteAllText(path, Serialize(obj), Encoding.UTF8);
	}

	public static void SaveToStream(Stream stream, Dictionary<string, object> dictionary)
	{
		byte[] bytes = Encoding.UTF8.GetBytes(Serialize(dictionary));
		stream.Write(bytes, 0, bytes.Length);
	}

	public static Dictionary<string, object> LoadFromFile(string path)
	{
		return DeserializeString(File.ReadAllText(path, Encoding.UTF8));
	}
}
