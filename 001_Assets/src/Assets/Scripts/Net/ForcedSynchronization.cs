using System;
using System.Collections.Generic;
using System.Linq;
using Drasania.Net;

/// <summary>
/// One synchronization, started by Synchronizer.ForceSynchronization and driven by Poll(): fetches the server's
/// copies (getuserdata), merges them in, saves the local files and sends back (setuserdata) what the server lacks.
/// Without a client it only saves the local files.
/// </summary>
public class ForcedSynchronization : Pollable
{
	AuthenticatedClient client;
	List<Synchronizable> synchronizables;
	Action onSuccess;
	Action<ResponseStatus, string> onFailed;
	bool savedLocally;

	public bool isDone { get; private set; }

	public ForcedSynchronization(AuthenticatedClient client, List<Synchronizable> synchronizables, Action onSuccess, Action<ResponseStatus, string> onFailed)
	{
		this.client = client;
		this.synchronizables = synchronizables;
		this.onSuccess = onSuccess;
		this.onFailed = onFailed;
		if (client != null)
		{
			client.GetUserData(synchronizables.Select(s => s.identifier).ToList(), Received, Finish);
		}
	}

	public void Poll()
	{
		if (client != null)
		{
			client.Poll();
		}
		else if (!savedLocally)
		{
			savedLocally = true;
			synchronizables.ForEach(s => s.Save());
			Finish();
		}
	}

	void Received(Dictionary<string, string> data)
	{
		var toSend = new List<Synchronizable>();
		foreach (Synchronizable synchronizable in synchronizables)
		{
			string json;
			if (!data.TryGetValue(synchronizable.identifier, out json) || string.IsNullOrEmpty(json)
				|| synchronizable.Merge(JSON.DeserializeString(json)))
			{
				toSend.Add(synchronizable);
			}
			synchronizable.Save();
		}
		if (toSend.Count == 0)
		{
			Finish();
		}
		else
		{
			client.SetUserData(Finish, Finish, toSend.ToArray());
		}
	}

	void Finish()
	{
		isDone = true;
		if (onSuccess != null)
		{
			onSuccess();
		}
	}

	void Finish(ResponseStatus status, string errorMessage)
	{
		isDone = true;
		if (onFailed != null)
		{
			onFailed(status, errorMessage);
		}
	}
}
