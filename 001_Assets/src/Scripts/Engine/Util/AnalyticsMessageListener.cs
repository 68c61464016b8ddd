/*
 * Tracks which Swrve message is on screen. Showing one blocks all input and records its name,
 * falling back to unknown, and dismissing it resets the name and unblocks input from the next
 * frame.
 */
using UnityEngine;
using Swrve;
using Swrve.Messaging;

public class AnalyticsMessageListener : ISwrveMessageListener
{
	private const string UnknownMessageName = "unknown";

	public string currentMessageName = UnknownMessageName;

	public void OnShow(SwrveMessageFormat format)
	{
		MasterInput.EnablePopupBlocksAllInput();
		if (format != null && format.Message != null)
		{
			this.currentMessageName = (format.Message.Name ?? UnknownMessageName);
		}
	}

	public void OnShowing(SwrveMessageFormat format)
	{
	}

	public void OnDismiss(SwrveMessageFormat format)
	{
		this.currentMessageName = UnknownMessageName;
		MasterInput.DisablePopupBlocksAllInputNextFrame();
	}
}
