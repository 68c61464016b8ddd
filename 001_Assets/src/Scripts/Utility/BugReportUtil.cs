using System;
using System.IO;
using UnityEngine;

/// <summary>Bug reports: each one is logged as an error and kept as a file in Paths.DocumentsPath/BugReports.</summary>
public static class BugReportUtil
{
	public static void SendReport(string title, string message, Exception exception, object details)
	{
		string report = title + "\n" + Game.version + " " + DateTime.UtcNow.ToString("u") + "\n" + message;
		if (exception != null)
		{
			report += "\n" + exception;
		}
		if (details != null)
		{
			report += "\n" + details;
		}
		Debug.LogError(report);
		string folder = Path.Combine(Paths.DocumentsPath, "BugReports");
		Directory.CreateDirectory(folder);
		File.WriteAllText(Path.Combine(folder, DateTime.UtcNow.Ticks + ".txt"), report);
	}
}
