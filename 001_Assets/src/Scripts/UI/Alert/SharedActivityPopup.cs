/*
 * Reuses one ActivityPopup per instance. Repeated Show calls update the existing popup's message
 * and cancel handler instead of pushing another, and Hide pops it.
 */
using System;
using UnityEngine;

public class SharedActivityPopup
{
    private ActivityPopup popup;
    private Action onCancel;


    public void Show(string message, Action onCancel = null)
    {
        this.onCancel = onCancel;
        // The popup gets a cancel handler only when the caller supplied onCancel; otherwise it
        // receives null.
        ActivityPopup.CancelDelegate onCancelStub = Cancel;
        if (onCancel == null)
            onCancelStub = null;

        if (popup == null)
            popup = ActivityPopup.Show(message, onCancelStub);
        else
        {
            popup.SetMessage(message);
            popup.SetCancelDelegate(onCancelStub);
        }
    }

    public void Cancel(ActivityPopup p)
    {
        // Drops the reference without popping, so the next Show creates a fresh popup. onCancel is
        // cleared before it runs, so it fires at most once even if it calls Show again.
        popup = null;
        if (onCancel != null)
        {
            Action cancel = onCancel;
            onCancel = null;
            cancel();
        }
    }

    public void Hide()
    {
        if (popup != null)
        {
            // Pops the top popup, so the activity popup is expected to still be on top.
            MonoSingleton<PopupSystem>.instance.Pop();
            popup = null;
            onCancel = null;
        }
    }
}
