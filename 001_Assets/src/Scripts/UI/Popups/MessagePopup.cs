/*
 * Init fills the labels and clones the hidden button template once for each Alert.Button, so that
 * each clone calls OnClickButton with its own action. A click or Back goes through Close, which
 * pops the popup and only then calls onDone.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The one-page message popup behind Alert: a caption, a message and a row of buttons. A button (or Back)
/// closes the popup and hands its action to the delegate.
/// </summary>
public class MessagePopup : Popup
{
	[SerializeField]
	private UILabel captionLabel;

	[SerializeField]
	private UILabel messageLabel;

	[SerializeField]
	private MessagePopupButton buttonTemplate;

	private Alert.Delegate onDone;

	private string backAction;

	public void Init(string caption, string message, Alert.Delegate onDone, string backAction, Alert.Button[] buttons)
	{
		captionLabel.text = caption ?? String.Empty;
		// A null caption becomes empty text, and the caption is hidden when null or empty.
		captionLabel.gameObject.SetActive(!String.IsNullOrEmpty(caption));
		messageLabel.text = message;
		this.onDone = onDone;
		this.backAction = backAction;
		// The template stays hidden so only the clones show; the clones go under its parent and
		// share its layout.
		buttonTemplate.gameObject.SetActive(false);
		foreach (Alert.Button button in buttons)
		{
			GameObject o = UnityEngine.Object.Instantiate(buttonTemplate.gameObject) as GameObject;
			o.name = button.text;
			GameObjectTools.AddChild(buttonTemplate.transform.parent, o.transform);
			o.SetActive(true);
			MessagePopupButton b = o.GetComponent<MessagePopupButton>();
			b.label = o.GetComponentInChildren<UILabel>();
			b.label.text = button.text;
			b.clickTarget = this;
			b.functionName = "OnClickButton";
			b.arguments = new List<string> { button.action };
		}
	}

	private void OnClickButton(MenuButton.ClickEvent e)
	{
		Close(e.arguments[0]);
	}

	protected override void DoBack()
	{
		Close(backAction);
	}

	protected override void OnClickBack()
	{
		Close(backAction);
	}

	private void Close(string action)
	{
		// A click arriving once this popup is no longer on top pops nothing and reports nothing,
		// so onDone runs at most once per pop.
		if (this != MonoSingleton<PopupSystem>.instance.Peek())
		{
			return;
		}
		// The delegate runs with this popup already off the stack, so any popup it shows is pushed
		// onto the stack as it now stands.
		MonoSingleton<PopupSystem>.instance.Pop();
		if (onDone != null)
		{
			onDone(this, action);
		}
	}
}
