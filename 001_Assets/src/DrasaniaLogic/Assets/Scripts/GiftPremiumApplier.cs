/*
 * Creates a temporary GameObject that runs a PurchaseApplyActivity for the listener. Each frame it
 * polls both the premium jam and the activity. On success it announces the premium weeks
 * remaining, and either path then destroys the object and runs the caller's next actions.
 */
using UnityEngine;
using Drasania.Net;
using static Drasania.Net.PremiumJam;

class GiftPremiumApplier : MonoBehaviour
{
    public static void Create(PurchaseListener listener, AnalyticsMessageButtonListener.NextActions actions)
    {
        GameObject parent = new GameObject("Premium Applier");
        GiftPremiumApplier applier = parent.AddComponent<GiftPremiumApplier>();
        applier.Init(listener, actions);
    }

    void Init(PurchaseListener listener, AnalyticsMessageButtonListener.NextActions actions)
    {
        this.actions = actions;
        applyActivity = new PurchaseApplyActivity(listener, OnSuccess, OnFinish);
        applyActivity.Show();
    }

    void Update()
    {
        TurboNet.instance.jamManager.premiumJam.Poll();
        if (applyActivity != null)
        {
            applyActivity.Poll();
        }
    }

    void OnSuccess()
    {
        // Cleared first so Update stops polling the finished activity; with no cached round the
        // alert is skipped.
        applyActivity = null;
        JamRound round = TurboNet.instance.jamManager.cachedJamRound.Get();
        if (round == null)
        {
            OnFinish();
            return;
        }

        Alert.Show(null, "You now have " + round.premiumRoundsLeft + " premium weeks!", Alert.Type.Ok, delegate(MessagePopup popup, string action)
        {
            OnFinish();
        });
    }

    void OnFinish()
    {
        applyActivity = null;
        // Unity destroys the object at the end of the frame, so the following call still runs on
        // this instance.
        Destroy(gameObject);
        actions.DoActions();
    }

    PurchaseApplyActivity applyActivity;
    AnalyticsMessageButtonListener.NextActions actions;
}
