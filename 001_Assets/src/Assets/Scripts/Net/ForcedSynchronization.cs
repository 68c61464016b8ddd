using System;
using System.Collections.Generic;
using Drasania.Net;

/// <summary>
/// One synchronization with the TurboNet cloud, started by Synchronizer.ForceSynchronization and driven by Poll().
/// </summary>
public class ForcedSynchronization : Pollable
{
	public void Poll()
	{
		throw new NotImplementedException();
	}
}
