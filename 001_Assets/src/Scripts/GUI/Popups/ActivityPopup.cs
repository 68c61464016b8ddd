/*
 * Popup with a message, a spinning indicator and an optional cancel option. Show sets the message
 * and delegate before pushing. The cancel label appears only when a delegate is given. Cancel and
 * back both pop and then call the delegate. Without a delegate they do nothing, so other code must
 * pop the popup.
 */
using UnityEngine;

public class ActivityPopup : Popup
{
	#region Types
	public delegate void CancelDelegate(ActivityPopup popup);
	#endregion

	[SerializeField]
	private Animation activityIndicator;
	[SerializeField]
	private float animationSpeed;
	[SerializeField]
	private UILabel messageLabel;
	[SerializeField]
	private UILabel cancelLabel;

	private CancelDelegate cancelDelegate;
	private float animationTime;

	#region Public
	public static ActivityPopup Show(string message, CancelDelegate cancelDelegate = null)
	{
		PopupSystem popups = MonoSingleton<PopupSystem>.instance;
		ActivityPopup popup = popups.CreatePopup<ActivityPopup>("ActivityPopup");
		popup.SetMessage(message);
		popup.SetCancelDelegate(cancelDelegate);
		popups.Push(popup);
		
		return popup;
	}

	public void SetMessage(string message)
	{
		this.messageLabel.text = message;
	}

	public void SetCancelDelegate(CancelDelegate cancelDelegate = null)
	{
		this.cancelDelegate = cancelDelegate;
		this.cancelLabel.gameObject.SetActive(cancelDelegate != null);
	}
	#endregion

	#region Callbacks
	private void OnClickCancel()
	{
		if (this.cancelDelegate != null)
		{
			MonoSingleton<PopupSystem>.instance.Pop();
			this.cancelDelegate(this);
		}
	}
	#endregion

	#region Overrides of Popup
	protected override void Update()
	{
		base.Update();

		this.activityIndicator["Activity Indicator"].speed = this.animationSpeed;
	}

	protected override void DoBack()
	{
		OnClickCancel();
	}
	#endregion
}
