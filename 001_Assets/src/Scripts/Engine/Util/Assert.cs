using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

internal class Assert
{
	/// <summary>
	/// Calls and their arguments compile out outside the editor. On failure the error is logged,
	/// then both a debugger break and an editor pause are requested.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	public static void Test(bool comparison)
	{
        if (!comparison)
        {
            Debug.LogError("Assert Failed!");

            // for some reason using break only in these asserts does not allow inspector break, 
            // so we need to issue debugbreak as well
            Debug.DebugBreak();
            Debug.Break();
        }
	}

	/// <summary>
	/// Same as the overload above, but logs the given message instead of a fixed text.
	/// </summary>
	[Conditional("UNITY_EDITOR")]
	public static void Test(bool comparison, string message)
	{
        if (!comparison)
        {
            Debug.LogError(message);

            // for some reason using break only in these asserts does not allow inspector break, 
            // so we need to issue debugbreak as well
            Debug.DebugBreak();
            Debug.Break();
        }
	}
	
	[Conditional("UNITY_EDITOR")]
	public static void Test(object objectNotNull)
	{

	}

	[Conditional("UNITY_EDITOR")]
	public static void Test(object objectNotNull, string message)
	{

	}
}
