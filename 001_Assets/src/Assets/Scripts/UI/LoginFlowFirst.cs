/*
 * Login-method chooser whose buttons each close this popup first and then invoke the matching
 * callback if one is set. Back and cancel both end in onClickCancel.
 */
using System;

using UnityEngine;

public class LoginFlowFirst : Popup
{
    public Action onClickFacebook;
    public Action onClickTwitter;
    public Action onClickGameCenter;
    public Action onClickGooglePlay;
    public Action onClickCancel;

    [SerializeField]
    GameObject                  buttonVendorSpecific;
    [SerializeField]
    UISprite                    buttonIconVendorSpecific;
    [SerializeField]
    UILabel                     buttonLabelVendorSpecific;

    protected override void Start()
    {
        buttonLabelVendorSpecific.text = "Google Play";
        buttonIconVendorSpecific.spriteName = "google";

        base.Start();
    }

    void OnClickFacebook()
    {
        MonoSingleton<PopupSystem>.instance.Pop();
        if (onClickFacebook != null)
            onClickFacebook();
    }

    void OnClickTwitter()
    {
        MonoSingleton<PopupSystem>.instance.Pop();
        if (onClickTwitter != null)
            onClickTwitter();
    }

    /// <summary>
    /// The vendor-specific button reports through onClickGooglePlay.
    /// </summary>
    void OnClickVendorSpecific()
    {
        MonoSingleton<PopupSystem>.instance.Pop();
        if (onClickGooglePlay != null)
            onClickGooglePlay();
    }

    void OnClickCancel()
    {
        MonoSingleton<PopupSystem>.instance.Pop();
        if (onClickCancel != null)
            onClickCancel();
    }

    /// <summary>
    /// Both back paths go through OnClickCancel instead of the base back handling, so the popup is
    /// popped once and the caller is told about the cancel.
    /// </summary>
    protected override void OnClickBack()
    {
        OnClickCancel();
    }

    protected override void DoBack()
    {
        OnClickCancel();
    }
}
