using System;

/// <summary>
/// Message boxes: shows a MessagePopup with OK, Yes/No or the caller's own buttons. The delegate gets the
/// chosen button's action; "是" is Yes.
/// </summary>
public static class Alert
{
	public enum Type
	{
		Ok,
		YesNo
	}

	public class Button
	{
		public readonly string text;

		public readonly string action;

		public Button(string text, string action)
		{
			this.text = text;
			this.action = action;
		}
	}

	public delegate void Delegate(MessagePopup popup, string action);

	public const string yesAction = "是";

	public const string noAction = "否";

	public const string okAction = "OK";

	public static MessagePopup Show(string message, Type type = Type.Ok, Delegate onDone = null)
	{
		return Show(null, message, type, onDone);
	}

	public static MessagePopup Show(string caption, string message, Type type, Delegate onDone = null)
	{
		if (type == Type.YesNo)
		{
			return Show(caption, message, onDone, false, noAction, new Button(Language.Get("Yes"), yesAction), new Button(Language.Get("No"), noAction));
		}
		return Show(caption, message, onDone, false, okAction, new Button(Language.Get("OK"), okAction));
	}

	/// <summary>The popup with the given buttons; Back gives backAction. Every caller passes false for unknownFlag.</summary>
	public static MessagePopup Show(string caption, string message, Delegate onDone, bool unknownFlag, string backAction, params Button[] buttons)
	{
		PopupSystem popupSystem = MonoSingleton<PopupSystem>.instance;
		MessagePopup popup = popupSystem.CreatePopup<MessagePopup>("MessagePopup");
		popup.Init(caption, message, onDone, backAction, buttons);
		popupSystem.Push(popup);
		return popup;
	}

	/// <summary>A message for the player with the technical error under it.</summary>
	public static MessagePopup ShowError(string message, string errorMessage, Type type = Type.Ok, Delegate onDone = null)
	{
		string text = String.IsNullOrEmpty(errorMessage) || errorMessage.Trim().Length == 0 ? message : message + "\n\n" + errorMessage;
		return Show(null, text, type, onDone);
	}
}
