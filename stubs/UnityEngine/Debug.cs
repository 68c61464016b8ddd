// Stand-in for UnityEngine.Debug: the engine's log, written to standard error.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        // The game runs as its shipped build.
        public static bool isDebugBuild { get { return false; } }

        public static void Log(object message) { Write("", message); }

        public static void LogWarning(object message) { Write("Warning: ", message); }

        public static void LogError(object message) { Write("Error: ", message); }

        public static void LogException(Exception exception) { Write("Exception: ", exception); }

        public static void Break() {}

        public static void DebugBreak() {}

        static void Write(string kind, object message)
        {
            if (Environment.GetEnvironmentVariable("UNITY_LOG") == "off") return;
            Console.Error.WriteLine(kind + message);
        }
    }
}
