/*
 * A popup that shows a server send in progress or failed through the Animator bool "failed". Its
 * buttons only forward to onTryAgain and onCancel and leave closing to the caller. onUpdate runs
 * every frame after the base back-key handling.
 */
using System;
using UnityEngine;


public class SendToServerPopup : Popup
{
  [SerializeField]
  private Animator animator;

  public Action onTryAgain;
  public Action onCancel;
  public Action onUpdate;

  public delegate void CancelDelegate(SendToServerPopup popup);

  public static SendToServerPopup Show()
  {
    PopupSystem ps = MonoSingleton<PopupSystem>.instance;
    SendToServerPopup popup = ps.CreatePopup<SendToServerPopup>("SendToServerPopup");

    ps.Push(popup);

    return popup;
  }

  void Awake()
  {
    // Starts every new instance in the non-failed state.
    SetFailure(false);
  }

  public void SetFailure(bool failure)
  {
    animator.SetBool("failed", failure);
  }

  void OnClickTryAgain()
  {
    if (onTryAgain != null)
      onTryAgain();
  }

  void OnClickCancel()
  {
    if (onCancel != null)
      onCancel();
  }

  protected override void Update()
  {
    base.Update();

    if (onUpdate != null)
      onUpdate();
  }
}
