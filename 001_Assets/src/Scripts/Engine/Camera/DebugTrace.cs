/*
 * Logs the name, file, line and column of whichever method calls Trace, and the Conditional
 * attribute removes calls outside editor builds.
 */
using UnityEngine;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public static class DebugTrace {

	[Conditional("UNITY_EDITOR")]
	public static void Trace() {

        // Skipping one frame makes index zero the caller rather than Trace itself.
        StackTrace stackTrace = new StackTrace( 1, true );
        StackFrame stackFrame = stackTrace.GetFrames()[0];
        System.Reflection.MethodBase methodBase = stackFrame.GetMethod();

        Debug.Log( methodBase.Name + "\n" + stackFrame.GetFileName() + ":" + stackFrame.GetFileLineNumber() + ":" + stackFrame.GetFileColumnNumber() );
    }
}
