/*
 * A teaser that either closes and runs onFinished, or replaces itself with PremiumJamPopup opened
 * with "nag_teaser".
 */
using System;

using UnityEngine;

using Drasania.Net;


public class PremiumJamNagTeaser : Popup
{
    public Action onFinished;

    protected override void Start()
    {
        base.Start();
    }

    protected void OnClickGetItNow()
    {
        PopupSystem popupSystem = MonoSingleton<PopupSystem>.instance;
        // Popping first makes the purchase popup replace the teaser. onFinished is handed on and
        // fires when that popup finishes.
        popupSystem.Pop();
        PremiumJamPopup popup = popupSystem.CreatePopup<PremiumJamPopup>("PremiumJamPopup");
        popup.Init("nag_teaser");
        popup.onFinished = onFinished;
        popupSystem.Push(popup);
    }

    protected override void OnClickBack()
    {
        DoBack();
    }

    protected override void DoBack()
    {
        MonoSingleton<PopupSystem>.instance.Pop();
        if (onFinished != null)
            onFinished();
    }
}
