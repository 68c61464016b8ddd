using System;
using System.Collections.Generic;
using Drasania.Net;

/// <summary>
/// Keeps the player's synchronized data (profiles, purchases, achievements...) in step with the TurboNet cloud.
/// </summary>
public class Synchronizer : MonoSingleton<Synchronizer>
{
	List<Synchronizable> synchronizables = new List<Synchronizable>();

	List<ForcedSynchronization> running = new List<ForcedSynchronization>();

	protected override void Init()
	{
		DontDestroyOnLoad(gameObject);
	}

	public void AddSynchronizeable(Synchronizable synchronizable)
	{
		if (!synchronizables.Contains(synchronizable))
		{
			synchronizables.Add(synchronizable);
		}
	}

	public void RemoveSynchronizeable(Synchronizable synchronizable)
	{
		synchronizables.Remove(synchronizable);
	}

	/// <summary>
	/// Synchronizes now (only, when given, those synchronizables): the server's copies are merged in, the local
	/// files saved, and what the server lacks is sent back. Without the cloud (the setting off or no user
	/// connected) only the local files are saved. It starts now whatever the callers' flag says (none is asked).
	/// Driven by the Synchronizer each frame, and by the returned object's Poll() where the caller keeps it.
	/// </summary>
	public ForcedSynchronization ForceSynchronization(bool forceNow, Action onSuccess, Action<ResponseStatus, string> onFailed, Synchronizable[] only = null)
	{
		TurboNet turboNet = MonoSingleton<TurboNet>.instance;
		AuthenticatedClient client = null;
		if (DebugSettings.instance.syncWithTurboCloud && turboNet.IsAuthenticated())
		{
			client = turboNet.InstantiateAuthenticatedClient();
		}
		var synchronization = new ForcedSynchronization(client, new List<Synchronizable>(only ?? synchronizables.ToArray()), onSuccess, onFailed);
		running.Add(synchronization);
		return synchronization;
	}

	void Update()
	{
		foreach (ForcedSynchronization synchronization in running.ToArray())
		{
			synchronization.Poll();
			if (synchronization.isDone)
			{
				running.Remove(synchronization);
			}
		}
	}
}
