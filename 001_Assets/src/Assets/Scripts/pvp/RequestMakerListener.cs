using System;
using Drasania.Net;

/// <summary>
/// Hears how a request made for a screen ended (Succeed or Fail) and tells the screen when the screen polls it,
/// so that the answer of a screen that is gone reaches nobody.
/// </summary>
public class RequestMakerListener : Pollable
{
	private Action onSuccess;
	private Action onFailed;
	private bool? succeeded;

	public RequestMakerListener(Action onSuccess, Action onFailed)
	{
		this.onSuccess = onSuccess;
		this.onFailed = onFailed;
	}

	public void Succeed()
	{
		succeeded = true;
	}

	public void Fail()
	{
		succeeded = false;
	}

	public void Poll()
	{
		if (succeeded.HasValue)
		{
			bool success = succeeded.Value;
			succeeded = null;
			if (success)
			{
				onSuccess();
			}
			else
			{
				onFailed();
			}
		}
	}
}
