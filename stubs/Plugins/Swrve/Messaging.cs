// Stand-in for the Swrve SDK's in-app messaging types (Swrve.Messaging): the listener interfaces the game
// implements and the message format handed to them (SwrveComponent.cs shows the messages).
namespace Swrve.Messaging
{
	public class SwrveMessage
	{
		public string Name;
	}

	public class SwrveMessageFormat
	{
		public SwrveMessage Message;
	}

	public interface ISwrveMessageListener
	{
		void OnShow(SwrveMessageFormat format);
		void OnShowing(SwrveMessageFormat format);
		void OnDismiss(SwrveMessageFormat format);
	}

	public interface ISwrveCustomButtonListener
	{
		void OnAction(string customAction);
	}
}
