/*
 * Wraps a single SendToServerPopup. Show replaces the handlers on every call but creates and
 * pushes the popup only when none is shown. The popup's buttons and per-frame hook go through this
 * object, so handlers from a later Show take effect.
 */
using System;

public class SharedSendToServerPopup
{
  private SendToServerPopup popup;

  public Action onTryAgain;
  public Action onCancel;
  public Action onUpdate;

  public void Show(Action onTryAgain, Action onCancel, Action onUpdate = null)
  {
    this.onTryAgain = onTryAgain;
    this.onCancel = onCancel;
    this.onUpdate = onUpdate;

    if (popup == null)
    {
      popup = SendToServerPopup.Show();
      popup.onTryAgain = TryAgain;
      popup.onCancel = Cancel;
      popup.onUpdate = Update;
    }
  }

  public void Cancel()
  {
    // Read before Hide, because Hide clears onCancel.
    Action cancel = onCancel;
    Hide();
    if (cancel != null)
      cancel();
  }

  public void SetFailure()
  {
    if (popup != null)
      popup.SetFailure(true);
  }

  public void TryAgain()
  {
    // Returns the popup to the non-failed state before retrying.
    if (popup != null)
      popup.SetFailure(false);

    if (onTryAgain != null)
      onTryAgain();
  }

  void Update()
  {
    if (onUpdate != null)
      onUpdate();
  }

  public void Hide()
  {
    if (popup != null)
    {
      // Pops the top popup, so the send popup is expected to be on top, and clears all handlers
      // with it.
      MonoSingleton<PopupSystem>.instance.Pop();
      popup = null;
      onTryAgain = null;
      onCancel = null;
      onUpdate = null;
    }
  }
}
