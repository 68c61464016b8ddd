/// <summary>
/// Switches for developers. Each holds the value the shipped game uses; a debug run sets them.
/// </summary>
public class DebugSettings
{
	static DebugSettings m_instance;

	public static DebugSettings instance
	{
		get
		{
			if (m_instance == null)
			{
				m_instance = new DebugSettings();
			}
			return m_instance;
		}
	}

	/// <summary>Offer the hi-res pack download even where the device would not load it.</summary>
	public bool debugAssetBundleLoading;

	/// <summary>Treat every track as unlocked.</summary>
	public bool unlockAllTracks;

	/// <summary>Keep the user's files unencrypted.</summary>
	public bool useRawUserFiles;

	/// <summary>Synchronize the profile with the TurboNet cloud after a login.</summary>
	public bool syncWithTurboCloud = true;

	public bool verboseTwitterLogging;

	/// <summary>Skip the store: only for debug runs, the shipped game always sells.</summary>
	public bool freeInAppPurchases;
}
