// Runs every SharpUnit test case of this assembly; an argument keeps only the tests whose name contains it.
// The tests keep their files in a folder of their own; an exception the engine logs while a test runs fails it.
using System;
using System.IO;
using UnityEngine;

public static class Program
{
    public static int Main(string[] args)
    {
        string dataPath = Path.Combine(Path.GetTempPath(), "game-tests-" + Environment.ProcessId);
        Environment.SetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH", dataPath);
        Environment.SetEnvironmentVariable("UNITY_LOG", "off");
        string exception = null;
        EngineHost.exceptionLogged += e => exception = exception ?? e.ToString();
        try {
            return SharpUnit.TestRunner.RunAll(typeof(Program).Assembly, args.Length > 0 ? args[0] : null,
                () => { string logged = exception; exception = null; return logged; });
        } finally {
            if (Directory.Exists(dataPath)) Directory.Delete(dataPath, true);
        }
    }
}
