/*
 * A yes/no prompt. Init sets the message, callbacks and privacy link, and shows the privacy button
 * only for a non-empty link. Yes and No pop the popup before running their callback. Privacy opens
 * the link with Application.OpenURL and leaves the popup open.
 */
using System;
using UnityEngine;

public class SubscribePopup : Popup
{
  private Action onYes;
  private Action onNo;
  private string privacyLink;

  [SerializeField]
  private UILabel messageLabel;
  [SerializeField]
  private GameObject privacyButton;

  public void Init(Action onYes, Action onNo, string privacyLink, string subscribeText)
  {
    messageLabel.text = subscribeText;
    privacyButton.SetActive(!string.IsNullOrEmpty(privacyLink));
    this.privacyLink = privacyLink;
    this.onNo = onNo;
    this.onYes = onYes;
  }

  void OnClickYes()
  {
    MonoSingleton<PopupSystem>.instance.Pop();
    if (onYes != null)
      onYes();
  }

  void OnClickNo()
  {
    MonoSingleton<PopupSystem>.instance.Pop();
    if (onNo != null)
      onNo();
  }

  void OnClickPrivacy()
  {
    Application.OpenURL(privacyLink);
  }
}
