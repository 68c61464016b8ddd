/*
 * A nag that either closes and runs onFinished, or replaces itself with PremiumJamPopup, which is
 * opened with analyticsName and handed onFinished.
 */
using System;

using UnityEngine;

using Drasania.Net;



public class PremiumTrackPreviewNag : Popup
{
    public Action onFinished;

    /// <summary>
    /// A serialized public field, so the name passed to PremiumJamPopup.Init can differ per prefab.
    /// </summary>
    public string analyticsName = "track_preview_nag";

    protected override void Start()
    {
        base.Start();
    }

    protected void OnClickGetIt()
    {
        PopupSystem popupSystem = MonoSingleton<PopupSystem>.instance;
        popupSystem.Pop();
        PremiumJamPopup popup = popupSystem.CreatePopup<PremiumJamPopup>("PremiumJamPopup");
        popup.Init(analyticsName);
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
