// Compile this file ONLY for non-iOS platforms
#if UNITY_ANDROID || UNITY_EDITOR || UNITY_STANDALONE_WIN || UNITY_STANDALONE_LINUX || UNITY_STANDALONE_OSX

using UnityEngine;
using System;

/// <summary>
/// Dummy implementation of Apple’s Game Center API
/// </summary>
public static class GameService
{
    public static class Binding
    {
        internal static bool initialized = false;

        private static string playerId =  SystemInfo.deviceUniqueIdentifier + "renbemex";
        public static bool isPlayerAuthenticated 
        { 
            get
            {
                return initialized;
            }
        }
        public static void AuthenticateLocalPlayer() 
        {
            MonoSingleton<DummyGameService>.EnsureExistance();
        }
        public static void Logout() 
        {
            MonoSingleton<DummyGameService>.EnsureExistance();
        }
        public static string playerIdentifier
        {
            get
            {
                return PlayerPrefs.GetString("Uid");
            }
        }
        private static string alias = " ";
		public static string playerAlias 
        {
            get
            {
                if (!initialized)
                {
                    return null;
                }
                else
                {
                    return alias;
                }
            }
        }
    }

    public static class Manager
    {
        private static System.Action m_playerAuthenticated = null;
        private static System.Action<string> m_playerAuthenticatedWithParameter;
        private static System.Action<string> GetActionWithParameter(System.Action actionWithoutParameter)
        {
            return new System.Action<string>(x => actionWithoutParameter());
        }
        public static System.Action playerAuthenticated
        {
            set
            {
                if (m_playerAuthenticated != null || m_playerAuthenticatedWithParameter != null)
                {
                    DummyGameService.playerAuthenticated -= m_playerAuthenticated;
                }
                if (value != null)
                {
                    DummyGameService.playerAuthenticated += value;
                }
                m_playerAuthenticated = value;
            }
        }
        
        private static System.Action<string> m_playerFailedToAuthenticate;
        public static System.Action<string> playerFailedToAuthenticate
        {
            set
            {
                if (m_playerFailedToAuthenticate != null)
                {
                    DummyGameService.playerFailedToAuthenticate -= m_playerFailedToAuthenticate;
                }
                if (value != null)
                {
                    DummyGameService.playerFailedToAuthenticate += value;
                }
                m_playerFailedToAuthenticate = value;
            }
        }
    }
}



#endif // PLATFORM == ANDROID / EDITOR / STANDALONE etc
