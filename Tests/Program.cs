// Runs every SharpUnit test case of this assembly; an argument keeps only the tests whose name contains it.
// The tests keep their files in a folder of their own.
using System;
using System.IO;

public static class Program
{
    public static int Main(string[] args)
    {
        string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
        Environment.SetEnvironmentVariable("UNITY_LOG", "off");
        try {
            return SharpUnit.TestRunner.RunAll(typeof(Program).Assembly, args.Length > 0 ? args[0] : null);
        } finally {
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }
    }
}
