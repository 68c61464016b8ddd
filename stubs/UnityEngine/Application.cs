// Stand-in for UnityEngine.Application: the player's folders (persistentDataPath is the setting
// UNITY_PERSISTENT_DATA_PATH, by default a folder in the user's home), the device (an Android player),
// and level loading (scenes are not data: the game's own code creates what a scene holds).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13
    }

    public enum SystemLanguage
    {
        Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian,
        Faroese, Finnish, French, German, Greek, Hebrew, Hugarian, Icelandic, Indonesian, Italian, Japanese, Korean,
        Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian,
        Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown = 42
    }

    public static partial class Application
    {
        static readonly List<string> levels = new List<string>();

        public static string persistentDataPath
        {
            get
            {
                string path = Environment.GetEnvironmentVariable("UNITY_PERSISTENT_DATA_PATH")
                    ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".madskills2");
                Directory.CreateDirectory(path);
                return path;
            }
        }

        public static string temporaryCachePath
        {
            get { return Path.Combine(persistentDataPath, "Cache"); }
        }

        /// <summary>The game's shipped content, copied beside the program by the build.</summary>
        public static string streamingAssetsPath
        {
            get { return Path.Combine(AppContext.BaseDirectory, "StreamingAssets"); }
        }

        public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

        public static bool isEditor { get { return false; } }

        /// <summary>The language of the machine's UI culture.</summary>
        public static SystemLanguage systemLanguage
        {
            get
            {
                SystemLanguage language;
                return Enum.TryParse(CultureInfo.CurrentUICulture.EnglishName.Split(' ')[0], out language) ? language : SystemLanguage.Unknown;
            }
        }

        /// <summary>The URLs the game asked the device to open, in order (the host shows them).</summary>
        public static readonly System.Collections.Generic.List<string> openedURLs = new System.Collections.Generic.List<string>();

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
            openedURLs.Add(url);
        }

        /// <summary>The player would end; here the settings are saved and the host goes on.</summary>
        public static void Quit()
        {
            Debug.Log("Application.Quit");
            PlayerPrefs.Save();
        }

        public static string loadedLevelName { get; internal set; } = "";

        public static int loadedLevel { get; internal set; }

        public static bool isLoadingLevel { get { return false; } }

        public static void LoadLevel(int index) { Load(index < levels.Count ? levels[index] : index.ToString(), index); }

        /// <summary>Levels are numbered in the order they are first loaded.</summary>
        public static void LoadLevel(string name)
        {
            if (!levels.Contains(name)) levels.Add(name);
            Load(name, levels.IndexOf(name));
        }

        /// <summary>Destroys the scene but its DontDestroyOnLoad objects; OnLevelWasLoaded follows at the next frame.</summary>
        static void Load(string name, int index)
        {
            foreach (GameObject go in EngineHost.roots.ToList()) if (!go.keepOnLoad) go.DestroyNow();
            loadedLevelName = name;
            loadedLevel = index;
            EngineHost.levelLoaded = index;
        }
    }
}
