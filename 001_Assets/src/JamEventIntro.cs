/*
 * Runs the intro screen for the current jam event, which collects or confirms an email address and
 * opts the player into the event. OnEnter loads the event art and text and reads the saved email
 * and the last opted event from PrivateProfile. UpdateState then picks the description, footnote
 * and visible buttons from three flags: hasEmail, hasOptIn and emailIsValid. Update checks the
 * typed email every frame and polls the pending registration. Continuing saves the email and event
 * id, optionally shows a subscribe popup, registers the email through jamManager, and finally
 * calls Continue, which records the event as seen and invokes onContinue.
 */
using System.Linq;
using UnityEngine;
using Drasania.Net;

public class JamEventIntro : Menu {
    [RestoreFromStash]
    public System.Action onContinue;

    [SerializeField]
    GameObject skipButton;

    [SerializeField]
    GameObject continueButton;

    [SerializeField]
    GameObject emailInputField;

    [SerializeField]
    GameObject enterButton;

    [SerializeField]
    UILabel description;

    [SerializeField]
    UILabel footnote;

    [SerializeField]
    UISprite banner;

    [SerializeField]
    UISprite logo;

    [SerializeField]
    UILabel emailInputFieldLabel;

    [SerializeField]
    UISprite emailOk;

    [SerializeField]
    UISprite emailNotOk;

    SharedActivityPopup activityPopup = new SharedActivityPopup();

    bool emailIsValid;
    string lastOptedEvent;
    string currentEventId;
    bool hasEmail;
    bool hasOptIn;
    Pollable registerEmailPoll;

    /// <summary>
    /// The menu is needed whenever the saved lastOptedEvent differs from this event's id, so opting
    /// into one event does not carry over to the next.
    /// </summary>
    public static bool IsMenuNeeded(Drasania.Net.Event evnt) {
        var pp = MonoSingleton<PrivateProfile>.instance;
        var lastOptedEvent = pp.lastOptedEvent;
        
        return lastOptedEvent != evnt.id;
    }

    public override void OnEnter() {
        var eventManager = MonoSingleton<TurboNet>.instance.eventManager;

        // With no current event, the menu pops itself and shows an alert, and none of the later
        // steps run.
        if (!eventManager.hasCurrentEvent) {
            MonoSingleton<MenuSystem>.instance.Pop((_) => {
                Alert.Show("No event available, can't open event intro", Alert.Type.Ok);
            });
            return;
        }

        var currentEvent = eventManager.cachedCurrentEvent.Get();

        // Banner
        var bannerSpriteRestore = new EventMenuHelper.SpriteRestore(eventManager.cachedCurrentEvent, banner, "jam_event_intro_banner");
        bannerSpriteRestore.Poll();

        // Banner and logo are hidden when SpriteRestore reports that it has not loaded the event.
        if (!bannerSpriteRestore.hasLoadedEvent) {
            banner.gameObject.SetActive(false);
        }

        // Logo
        var logoSpriteRestore = new EventMenuHelper.SpriteRestore(eventManager.cachedCurrentEvent, logo, "jam_event_intro_logo");
        logoSpriteRestore.Poll();

        if (!logoSpriteRestore.hasLoadedEvent) {
            logo.gameObject.SetActive(false);
        }

        // Background
        var bg = eventManager.GetTexture(currentEvent, "jam_background");
        if (bg != null) {
            MonoSingleton<MenuSystem>.instance.ChangeBackground(bg);
        } else {
            MonoSingleton<MenuSystem>.instance.RestoreBackground();
        }

        currentEventId = currentEvent.id;

        var pp = MonoSingleton<PrivateProfile>.instance;
        lastOptedEvent = pp.lastOptedEvent;
        // The player counts as opted in only when the saved event id matches the current event's
        // id.
        hasOptIn = lastOptedEvent == currentEventId;

        var eventEmail = pp.eventEmail;
        hasEmail = !string.IsNullOrEmpty(eventEmail);
        if (hasEmail) {
            emailInputFieldLabel.text = eventEmail;
        }
      
        UpdateState();
    }

    void UpdateState() {
        var currentEvent = MonoSingleton<TurboNet>.instance.eventManager.cachedCurrentEvent.Get();

        string emailInputFieldDesc = string.Empty;
        string joinEventDesc = string.Empty;

        string emailOkDesc = string.Empty;

        string emailInputFieldFootnote = string.Empty;
        string joinEventFootnote = string.Empty;
        string emailOkFootnote = string.Empty;

        currentEvent.texts.TryGetValue("jam_event_intro_enter_email_text", out emailInputFieldDesc);
        currentEvent.texts.TryGetValue("jam_event_intro_join_text", out joinEventDesc);
        currentEvent.texts.TryGetValue("jam_event_intro_email_ok_text", out emailOkDesc);

        currentEvent.texts.TryGetValue("jam_event_intro_enter_email_footnote", out emailInputFieldFootnote);
        currentEvent.texts.TryGetValue("jam_event_intro_join_footnote", out joinEventFootnote);
        currentEvent.texts.TryGetValue("jam_event_intro_email_ok_footnote", out emailOkFootnote);

        
        // Three cases set the texts. A saved email that is opted in, or a typed email that is
        // valid, shows the email-ok texts. A saved email that is not opted in shows the join
        // texts. Anything else shows the enter-email texts.
        if (hasEmail) {
            if (hasOptIn) {
                description.text = emailOkDesc;
                footnote.text = emailOkFootnote;
            }
            else {
                description.text = joinEventDesc;
                footnote.text = joinEventFootnote;
            }
        }
        else if (emailIsValid) {
            description.text = emailOkDesc;
            footnote.text = emailOkFootnote;
        }
        else {
            description.text = emailInputFieldDesc;
            footnote.text = emailInputFieldFootnote;
        }
        
        emailOk.gameObject.SetActive(emailIsValid);
        emailNotOk.gameObject.SetActive(!emailIsValid);

        // With a saved email but no opt-in, the enter button replaces the input field and only
        // skip is offered. In every other case the input field is shown, with skip for an invalid
        // email and continue for a valid one.
        var canJoinWithSavedEmail = hasEmail && !hasOptIn;
        enterButton.SetActive(canJoinWithSavedEmail);
        emailInputField.SetActive(!canJoinWithSavedEmail);

        skipButton.SetActive(!emailIsValid || canJoinWithSavedEmail);
        continueButton.SetActive(emailIsValid && !canJoinWithSavedEmail);
    }

    void OnClickSkip() {
        Continue();
    }

    void OnClickPrivacy() {
        Application.OpenURL("http://www.game-site.example/privacy");
    }

    void OnClickJoinEvent(){
        // Once opted in, canJoinWithSavedEmail turns false, so the input field comes back already
        // filled with the saved email and continue appears when that email passes validation.
        hasOptIn = true;
        UpdateState();
    }

    void OnClickContinue() {
        var pp = MonoSingleton<PrivateProfile>.instance;
        // Email and event id are saved before any network call. The opt-in is therefore kept even
        // if registration later fails and the player continues anyway.
        pp.eventEmail = emailInputFieldLabel.text;
        pp.lastOptedEvent = currentEventId;
        pp.UpdateModificationDateAndSave();

        if (!ShowSubscribePopup()) {
            Subscribe(false);
        }
    }

    /// <summary>
    /// Returns true only when the event supplies subscribe text. In that case the popup's two
    /// callbacks subscribe with or without the sponsor option, and OnClickContinue does not call
    /// Subscribe itself.
    /// </summary>
    bool ShowSubscribePopup() {
        var currentEvent = MonoSingleton<TurboNet>.instance.eventManager.cachedCurrentEvent.Get();
        var popupText = string.Empty;
        var policyUrl = string.Empty;

        currentEvent.texts.TryGetValue("jam_event_intro_email_subscribe_text", out popupText);
        currentEvent.texts.TryGetValue("jam_event_intro_email_subscribe_policy_url", out policyUrl);

        var hasPopupText = !string.IsNullOrEmpty(popupText);

        if (hasPopupText) {
            var popup = MonoSingleton<PopupSystem>.instance.CreatePopup<SubscribePopup>("SubscribePopup");
            popup.Init(() => Subscribe(true),
                       () => Subscribe(false),
                       policyUrl,
                       popupText);
            MonoSingleton<PopupSystem>.instance.Push(popup);
        }

        return hasPopupText;
    }

    void Subscribe(bool subscribeToSponsor) {
        activityPopup.Show("Sending information...", Continue);

        // The returned Pollable is stored so Update can poll it every frame. Success hides the
        // activity popup and continues. An error offers a retry, which calls Subscribe again with
        // the same flag, or continues without registering.
        registerEmailPoll = MonoSingleton<TurboNet>.instance.jamManager.RegisterEmail(emailInputFieldLabel.text.Trim(),
                                                                                     subscribeToSponsor,
                                                                                     () => { 
                                                                                         activityPopup.Hide();
                                                                                         Continue();
                                                                                     },
                                                                                     errorMsg => {
                                                                                         activityPopup.Hide();
                                                                                         Alert.Show("Failed to subscribe email", "Do you want to try again?\n\nError message: " + errorMsg, Alert.Type.YesNo, (popup, action) => {
                                                                                             if (action == "是") {
                                                                                                 Subscribe(subscribeToSponsor);
                                                                                             } else {
                                                                                                 Continue();
                                                                                             }
                                                                                         });
                                                                                     });
    }

    void Continue() {
        var eventManager = MonoSingleton<TurboNet>.instance.eventManager;
        var currentEvent = eventManager.cachedCurrentEvent.Get();
        // The intro is marked as seen in PlayerPrefs under the event id whether the player skipped
        // or registered.
        PlayerPrefs.SetString("lastSeenJamEventIntro", currentEvent.id);

        if (onContinue != null) {
            onContinue();
        }
    }

    void ValidateEmail() {
        emailIsValid = false;

        var email = emailInputFieldLabel.text;
        if (!string.IsNullOrEmpty(email)) {
            var emailParts = email.Split('@');

            if (emailParts.Length == 2 && !string.IsNullOrEmpty(emailParts.First())) {
                var domainParts = emailParts.Last().Split('.');

                emailIsValid = domainParts.Length >= 2 && !string.IsNullOrEmpty(domainParts.First()) && !string.IsNullOrEmpty(domainParts.Last());
            }
        }
    }

    public override void OnExit () {
        base.OnExit ();

        // This undoes the background change made in OnEnter.
        MonoSingleton<MenuSystem>.instance.RestoreBackground();
    }

    protected override void Update(){
        var wasEmailValid = emailIsValid;
        ValidateEmail();

        // Validation runs every frame, but UpdateState runs only when the result flips, so the
        // texts and buttons change just as typing crosses the valid line.
        if (wasEmailValid != emailIsValid) {
            UpdateState();
        }

        if (registerEmailPoll != null){
            registerEmailPoll.Poll();
        }
    }
}
