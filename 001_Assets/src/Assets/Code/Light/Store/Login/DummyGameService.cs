using UnityEngine;
using System;

/// <summary>
/// The service behind the dummy GameService: signs the local player in with the device's id, kept in
/// PlayerPrefs "Uid" (GameService.Binding.playerIdentifier), a frame after it is asked to exist.
/// </summary>
public class DummyGameService : MonoSingleton<DummyGameService>
{
    /// <summary>
    /// Both events are static, so subscribers stay attached across instances and must unsubscribe
    /// themselves.
    /// </summary>
    public static event Action playerAuthenticated;
    public static event Action<string> playerFailedToAuthenticate;

    protected override void Init()
    {
        // Keeps the service alive through scene loads, so sign-in runs only once per run.
        DontDestroyOnLoad(gameObject);
    }

    void Start()
    {
        string deviceId = SystemInfo.deviceUniqueIdentifier;
        // With no device id, nothing is stored and initialized stays false; only the failure event
        // fires.
        if (string.IsNullOrEmpty(deviceId))
        {
            if (playerFailedToAuthenticate != null)
            {
                playerFailedToAuthenticate("This device has no id to sign in with.");
            }
            return;
        }
        // The stored id is the device id with a fixed suffix appended, not the bare device id.
        PlayerPrefs.SetString("Uid", deviceId + "renbemex");
        PlayerPrefs.Save();
        GameService.Binding.initialized = true;
        // The events are null-checked because they may have no subscribers.
        if (playerAuthenticated != null)
        {
            playerAuthenticated();
        }
    }
}
