using System;

/// <summary>
/// Decisions shared by the synchronized player data.
/// </summary>
public static class SyncUtil
{
	/// <summary>True when the local copy was modified after the server's copy (and must win).</summary>
	public static bool IsLocalNewerThanServer(DateTime local, DateTime server)
	{
		return local > server;
	}
}
