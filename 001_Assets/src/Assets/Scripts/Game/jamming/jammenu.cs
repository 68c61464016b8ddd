/*
 * Base class for jam screens that adds event branding. GetEvent picks the event for a round, and
 * SetupEvent wraps it in an EventMenuHelper.Restorable with two callbacks: one installs a
 * clickable logo from the event atlas, hides the header and info button and swaps the background;
 * the other undoes all of that. Update polls this helper whenever no menu transition is running.
 */
using UnityEngine;
using Drasania.Net;

public class JamMenu : Menu
{
    [SerializeField]
    private GameObject header;
    [SerializeField]
    private GameObject infoButton;
    [SerializeField]
    private Transform eventNode;

    private GameObject eventLogo;
    protected EventMenuHelper.Restorable eventPoll;

    private bool isShowingEventLogo;
    private bool isShowingEventBackground;

    /// <summary>
    /// Returns null when the round has no event id; the current round uses the event manager's
    /// current event, and other rounds look theirs up by id.
    /// </summary>
    protected CachedEvent GetEvent(JamRound jamRound, bool isCurrentRound)
    {
        CachedEvent evnt = null;

        if (!string.IsNullOrEmpty(jamRound.eventId))
        {
            EventManager em = TurboNet.instance.eventManager;
            evnt = isCurrentRound ? em.cachedCurrentEvent : em.GetEvent(jamRound.eventId);
        }

        return evnt;
    }

    protected void SetupEvent(CachedEvent evnt, bool runOnlyOnce)
    {
        eventPoll = new EventMenuHelper.Restorable(evnt, () =>
         {
             // With runOnlyOnce set, either callback clears eventPoll, so Update stops polling
             // after the first one fires.
             if (runOnlyOnce)
             {
                 eventPoll = null;
             }

             EventManager em = TurboNet.instance.eventManager;
             UIAtlas atlas = em.GetAtlas(evnt.Get());

             // Any earlier logo is destroyed first, so repeated callbacks never stack logos.
             if (eventLogo)
             {
                 Destroy(eventLogo);
                 eventLogo = null;
             }

             // Without a "jam_logo" sprite, the header and info button stay as they are and only
             // the background changes.
             if (atlas.GetSprite("jam_logo") != null)
             {
                 eventLogo = new GameObject("EventLogo");
                 eventLogo.layer = LayerMask.NameToLayer("Menu");
                 eventLogo.transform.parent = eventNode;

                 UISprite logoSprite = eventLogo.AddComponent<UISprite>();
                 logoSprite.atlas = atlas;
                 logoSprite.spriteName = "jam_logo";
                 logoSprite.MakePixelPerfect();
                 logoSprite.depth = 5;
                 logoSprite.pivot = UIWidget.Pivot.TopRight;
                 logoSprite.width = Platform.GetMenuWidgetSize(logoSprite.width);
                 logoSprite.height = Platform.GetMenuWidgetSize(logoSprite.height);

                 BoxCollider logoCollider = eventLogo.AddComponent<BoxCollider>();
                 logoCollider.isTrigger = true;
                 // The pivot is top-right, so the collider is centred half a size up and to the
                 // left; a 200x100 sprite gives a centre of (-100, -50).
                 logoCollider.center = new Vector2(-logoSprite.width, -logoSprite.height) * 0.5f;
                 logoCollider.size = new Vector2(logoSprite.width, logoSprite.height);

                 string eventLogoUrl = null;
                 // The link is read once here; clicking does nothing when it is missing or empty.
                 evnt.Get().texts.TryGetValue("jam_url", out eventLogoUrl);

                 UIButton logoButton = eventLogo.AddComponent<UIButton>();
                 logoButton.defaultColor = logoButton.disabledColor = logoButton.hover = Color.white;
                 logoButton.pressed = EventConstants.eventLogoPressedColor;
                 logoButton.duration = 0;
                 logoButton.onClick.Add(new EventDelegate(() =>
                 {
                     if (!string.IsNullOrEmpty(eventLogoUrl))
                     {
                         Application.OpenURL(eventLogoUrl);
                     }
                 }));

                 logoSprite.color = Color.white;
                 eventLogo.transform.localPosition = Vector3.zero;

                 header.SetActive(false);
                 if (infoButton != null)
                 {
                     infoButton.SetActive(false);
                 }
             }

             MenuSystem.instance.ChangeBackground(em.GetTexture(evnt.Get(), "jam_background"));
         }, () =>
         {
             if (runOnlyOnce)
             {
                 eventPoll = null;
             }

             header.SetActive(true);
             if (infoButton != null)
             {
                 infoButton.SetActive(true);
             }

             if (eventLogo)
             {
                 Destroy(eventLogo);
                 eventLogo = null;
             }

             MenuSystem.instance.RestoreBackground();
         });

        // Poll immediately to ensure we are in the proper initial state.
        eventPoll.Poll();
    }

    protected override void Update()
    {
        base.Update();

        if (!MonoSingleton<MenuSystem>.instance.IsTransitioning() && eventPoll != null)
        {
            eventPoll.Poll();
        }
    }
}
