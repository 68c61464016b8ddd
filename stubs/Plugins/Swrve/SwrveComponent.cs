// Stand-in for the Swrve SDK (SwrveComponent.SDK): the game registers its in-app message listener and custom
// button listener. No campaigns are downloaded: at the session start the SDK shows the message the setting
// SWRVE_MESSAGE names by its custom button's action (e.g. "shop?item=bike3"), as the root object "SwrveMessage";
// a tap on its "Button" hands the action to the custom button listener and dismisses the message.
using System;
using UnityEngine;
using Swrve.Messaging;

namespace Swrve
{
	public class SwrveSDK
	{
		public ISwrveMessageListener GlobalMessageListener;
		public ISwrveCustomButtonListener GlobalCustomButtonListener;

		public void SessionStart()
		{
			string action = Environment.GetEnvironmentVariable("SWRVE_MESSAGE");
			if (string.IsNullOrEmpty(action))
			{
				return;
			}
			var format = new SwrveMessageFormat { Message = new SwrveMessage { Name = "SWRVE_MESSAGE" } };
			var message = new GameObject("SwrveMessage");
			UnityEngine.Object.DontDestroyOnLoad(message);
			var button = new GameObject("Button").AddComponent<SwrveMessageButton>();
			button.transform.parent = message.transform;
			button.sdk = this;
			button.format = format;
			button.action = action;
			Debug.Log("Swrve: message shown, its button: " + action);
			if (GlobalMessageListener != null) GlobalMessageListener.OnShow(format);
		}
	}

	public class SwrveMessageButton : MonoBehaviour
	{
		internal SwrveSDK sdk;
		internal SwrveMessageFormat format;
		internal string action;

		void OnClick()
		{
			if (sdk.GlobalCustomButtonListener != null) sdk.GlobalCustomButtonListener.OnAction(action);
			if (sdk.GlobalMessageListener != null) sdk.GlobalMessageListener.OnDismiss(format);
			Destroy(transform.parent.gameObject);
		}
	}
}

public static class SwrveComponent
{
	public static readonly Swrve.SwrveSDK SDK = new Swrve.SwrveSDK();
}
