/*
 * Runs the weekly jam screen for one round held in a CachedJamRound, building one button per level
 * of that round. Each frame it refreshes that cache and polls a listener: a new board id or round
 * number restarts the whole screen, while other updates or a phase change only rebuild the level
 * buttons. One of the two Init methods must run before Start, because Start and StartNewRound read
 * cachedJamRound and roundIdHistory. Moving to an earlier or later week goes through a stack of
 * round ids, and each move builds a fresh JamMain that takes this menu's place. While another
 * round is being fetched, Update polls only that fetch and skips its usual refresh.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Drasania.Net;
using UnityEngine;

public class JamMain : JamMenu
{
    private const string inJamTutorial = "InJamTutorial";

    [SerializeField]
    private UILabel title;
    [SerializeField]
    private UILabel lblNextJam;
    [SerializeField]
    private GameObject templateLevelButton;
    [SerializeField]
    private GameObject leftBlock;
    [SerializeField]
    private GameObject trackActivityIndicator;
    [SerializeField]
    private NoConnection noConnection;
    [SerializeField]
    private LeaderboardSummary leaderboardSummary;

    [SerializeField]
    private HelpArrow helpArrow;

    [SerializeField]
    private MenuButton previousWeekButton;
    [SerializeField]
    private MenuButton nextWeekButton;

    [SerializeField]
    private UILabel nextWeekLabel;
    [SerializeField]
    private UILabel previousWeekLabel;

    // Restorable.
    [RestoreFromStash]
    private bool isCurrentRound = true;

    /// <summary>
    /// The round this screen shows; every rebuild, refresh and week change reads it through Get().
    /// </summary>
    [RestoreFromStash]
    private CachedJamRound cachedJamRound;
    /// <summary>
    /// Created in Start and polled from Update after each Refresh of cachedJamRound.
    /// </summary>
    private FileCacheListener cachedJamRoundListener;

    /// <summary>
    /// Non-null only while a different round is being fetched for week navigation; while it is set,
    /// Update polls this fetch instead of the shown round, and the fetch's callbacks or a cancel
    /// reset it to null.
    /// </summary>
    private CachedJamRound cachedJamRoundToOpen;
    private FileCacheListener cachedJamRoundToOpenListener;

    /// <summary>
    /// Ids of rounds left by going to earlier weeks, newest on top. The same stack object is handed
    /// to each new JamMain, so its pushes and pops carry over between screens.
    /// </summary>
    [RestoreFromStash]
    private Stack<string> roundIdHistory;

    // Don't restore these.
    private string jamRoundBoardId;
    /// <summary>
    /// Together with jamRoundBoardId and jamRoundNumber, this is a snapshot taken by StartNewRound;
    /// the cache listener and Update compare it with fresh data to choose between a full restart
    /// and a button rebuild.
    /// </summary>
    private JamRound.Phase jamRoundPhase;
    private long jamRoundNumber;

    /// <summary>
    /// Last division seen; Update refreshes the leaderboard summary when the jam manager reports a
    /// different one.
    /// </summary>
    private int divisionNumber;

    private long premiumRoundsLeft;

    /// <summary>
    /// Set on exit and after a stash restore, so the next OnEnter runs StartNewRound again; the
    /// snapshot fields above are not restored and would otherwise be stale.
    /// </summary>
    private bool roundNeedsUpdate;
    /// <summary>
    /// Hidden in Awake when the "vip" player pref equals 1.
    /// </summary>
    public GameObject VipButton;

    /// <summary>
    /// The template stays hidden so only its clones appear; the spinner and no-connection notice
    /// start hidden until Update or the listener decides otherwise.
    /// </summary>
    private void Awake()
    {
        if (PlayerPrefs.GetInt("vip") == 1)
            this.VipButton.SetActive(false);
        templateLevelButton.SetActive(false);
        trackActivityIndicator.SetActive(false);
        noConnection.Hide();
    }

    /// <summary>
    /// Shows the jam manager's current round and starts an empty history, which hides the next-week
    /// button.
    /// </summary>
    public void InitWithCurrentRound()
    {
        cachedJamRound = TurboNet.instance.jamManager.cachedJamRound;
        isCurrentRound = true;

        roundIdHistory = new Stack<string>();
        StartNewRound();
    }

    /// <summary>
    /// Stores the given stack reference rather than a copy, so later pushes and pops are seen by
    /// the menu that passed it.
    /// </summary>
    public void InitWithPreviousRound(CachedJamRound cachedRound, Stack<string> roundIdHistory)
    {
        cachedJamRound = cachedRound;
        this.roundIdHistory = roundIdHistory;
        isCurrentRound = false;

        StartNewRound();
    }

    public override void StashRestore()
    {
        roundNeedsUpdate = true;
    }

    public override void OnEnter()
    {
        base.OnEnter();

        if (roundNeedsUpdate)
        {
            StartNewRound();
            roundNeedsUpdate = false;
        }
    }

    public override void OnExit()
    {
        base.OnExit();

        roundNeedsUpdate = true;
    }

    /// <summary>
    /// The listener reacts only to successful fetches that changed the file; a changed board id or
    /// round number counts as a new round, anything else only needs a button rebuild. A connection
    /// failure shows the no-connection notice, and any success hides it again.
    /// </summary>
    protected override void Start()
    {
        base.Start();

        cachedJamRoundListener = new FileCacheListener((fileStatus, status, errorMessage) => {

            switch (status)
            {

                case FileCacheStatus.Success:

                    if (fileStatus == FileCacheFileStatus.Updated)
                    {
                        // Refresh the screen if a new cached JamRound is available.
                        JamRound loadedCachedJamRound = cachedJamRound.Get();

                        // For example, if the cache moves from round 12 to round 13, roundNumber
                        // differs and the whole screen is restarted.
                        if (jamRoundBoardId != loadedCachedJamRound.boardId.id || jamRoundNumber != loadedCachedJamRound.roundNumber)
                        {
                            if (isCurrentRound)
                            {
                                // The event is outdated since we found a new boardId.
                                TurboNet.instance.eventManager.cachedCurrentEvent.MarkOutOfDate();
                            }

                            StartNewRound();
                        }
                        else
                        {
                            // Update the round screen (like the light green/dark green track backgrounds).
                            UpdateRound();
                        }
                    }

                    noConnection.Hide();

                    break;

                case FileCacheStatus.ConnectionFailed:
                    noConnection.Show();
                    break;
            }
        });

        // runOnlyOnce is false here, so the event poll stays alive and JamMenu.Update keeps
        // polling it for the menu's lifetime.
        CachedEvent evnt = GetEvent(cachedJamRound.Get(), isCurrentRound);
        SetupEvent(evnt, runOnlyOnce: false);
    }

    /// <summary>
    /// Takes the snapshot the listener and Update compare against, then fills the labels and the
    /// level buttons. For round 12 the title starts with 12 and the arrow labels read 13 and 11.
    /// </summary>
    public void StartNewRound()
    {
        JamRound jamRound = cachedJamRound.Get();
        JamDivision jamDivision = TurboNet.instance.jamManager.jamDivision;

        jamRoundBoardId = jamRound.boardId.id;
        jamRoundNumber = jamRound.roundNumber;
        jamRoundPhase = jamRound.GetPhaseFromCurrentTime();

        divisionNumber = jamDivision.division;

        title.text = jamRound.roundNumber + Language.Get("VIP_JAM");
        nextWeekLabel.text = string.Empty + (jamRound.roundNumber + 1);
        previousWeekLabel.text = string.Empty + (jamRound.roundNumber - 1);

        // The summary is refreshed for this round's board only here and when the division changes
        // in Update.
        leaderboardSummary.Refresh(jamRound.boardId);

        UpdateRound();

        // Next week exists only after going back at least once, so the button follows the history
        // stack.
        nextWeekButton.gameObject.SetActive(roundIdHistory.Count > 0);
    }

    /// <summary>
    /// Destroys the previous level buttons and clones the template once per level, stacking them
    /// downward by heightAndMargins.
    /// </summary>
    void UpdateRound()
    {

        JamRound jamRound = cachedJamRound.Get();

        // Remove the old level buttons.
        JamMainLevelButton[] oldLevelButtons = leftBlock.GetComponentsInChildren<JamMainLevelButton>();
        foreach (JamMainLevelButton oldLevelButton in oldLevelButtons)
        {
            Destroy(oldLevelButton.gameObject);
        }

        for (int i = 0; i < jamRound.levels.Length; i++)
        {
            JamRound.Level level = jamRound.levels[i];

            GameObject levelButtonGO = Instantiate(templateLevelButton) as GameObject;
            JamMainLevelButton levelButtonComponents = levelButtonGO.GetComponent<JamMainLevelButton>();

            levelButtonGO.SetActive(true);
            // OnClickTrack parses this argument back into the level index.
            levelButtonComponents.menuButton.arguments[0] = i.ToString();
            // Falls back to the level's plain name when no localized name is set.
            levelButtonComponents.lblButtonText.text = string.IsNullOrEmpty(level.LocalName) ? level.name : level.LocalName;

            if (levelButtonComponents.lblBestScore != null)
            {
                // Only RACE levels show a best score; other modes get an empty label.
                if (level.gameMode == "RACE")
                {
                    levelButtonComponents.lblBestScore.text = string.Format("{0}", level.GetScoreText());
                }
                else
                {
                    levelButtonComponents.lblBestScore.text = string.Format("");
                }
            }
              

            if (levelButtonComponents.sprFlag != null && levelButtonComponents.sprDisabledFlag != null)
            {
                // The filled flag shows only for a score above zero; zero or a negative score
                // shows the disabled flag.
                if (level.GetScore() <= 0)
                {
                    levelButtonComponents.sprFlag.enabled = false;
                    levelButtonComponents.sprDisabledFlag.enabled = true;
                }
                else
                {
                    levelButtonComponents.sprFlag.enabled = true;
                    levelButtonComponents.sprDisabledFlag.enabled = false;
                }
            }

            if (i == 0 && helpArrow != null)
            {
                // The arrow moves onto the new first button in the same frame that the old
                // buttons' deferred Destroy is queued, so it is not destroyed with its old parent.
                GameObjectTools.AddChild(levelButtonComponents.menuButton.transform, helpArrow.transform);
                helpArrow.SetTargetButton(levelButtonComponents.menuButton);
            }

            // With heightAndMargins of 80, the third button (i = 2) sits at y = -160.
            levelButtonGO.transform.localPosition = new Vector3(0, -i * levelButtonComponents.heightAndMargins, 0);
            GameObjectTools.AddChild(leftBlock.transform, levelButtonGO.transform);
        }
    }

    /// <summary>
    /// More than one level opens the combined board for the round; exactly one opens that track's
    /// board; a round with no levels opens nothing.
    /// </summary>
    void OnClickLeaderboard()
    {
        JamRound jamRound = cachedJamRound.Get();
        MenuSystem ms = MonoSingleton<MenuSystem>.instance;

        if (jamRound.levels.Length > 1)
        {
            // Combined LB
            TrackLeaderboard trackLeaderboard = MonoSingleton<MenuSystem>.instance.CreateMenu<TrackLeaderboard>();
            trackLeaderboard.InitCombined(jamRound.boardId, jamRound.roundNumber + Language.Get("INAPP_WEEKS"), true);
            ms.Push(trackLeaderboard);
        }
        else if (jamRound.levels.Length > 0)
        {
            // Track LB

            TrackDescriptor trackDescriptor = jamRound.levels[0].CreateTrackDescriptor();

            var evnt = GetEvent(jamRound, isCurrentRound);

            bool hadTakenFirst = false;
            // The player's own score is shown only for the current round while it is still open.
            bool shouldShowPlayerScore = isCurrentRound && !jamRound.isClosed;

            TrackLeaderboard trackLeaderboard = MonoSingleton<MenuSystem>.instance.CreateMenu<TrackLeaderboard>();
            trackLeaderboard.Init(trackDescriptor, hadTakenFirst, shouldShowPlayerScore, evnt);
            ms.Push(trackLeaderboard);

        }
    }

    void OnClickInfo()
    {
        TutorialPopup popup = PopupSystem.instance.CreatePopup<TutorialPopup>("JamTutorialPopup");
        PopupSystem.instance.Push(popup);
    }

    void OnClickPits()
    {
        MonoSingleton<MenuSystem>.instance.Push("Pits");
    }

    void OnClickProfile()
    {
        Alert.Show(Language.Get("Profile"), Language.Get("NOT YET AVAILABLE"), Alert.Type.Ok, null);
    }

    void OnClickPremium()
    {
        RecvAndroidMessage.BuyVip();
    }

    /// <summary>
    /// The index comes from the string stored on the button in UpdateRound.
    /// </summary>
    void OnClickTrack(MenuButton.ClickEvent e)
    {
        int index = int.Parse(e.arguments[0]);
        OpenLevel(index);
    }

    protected override void OnClickBack()
    {
        DoBack();
    }

    /// <summary>
    /// Restores the default background and clears old cached events before popping, then frees
    /// memory once the pop finishes.
    /// </summary>
    protected override void DoBack()
    {
        MenuSystem ms = MonoSingleton<MenuSystem>.instance;
        ms.RestoreBackground();

        EventManager em = TurboNet.instance.eventManager;
        em.ClearOldCachedEvents(null);

        ms.Pop(menu =>
        {
            System.GC.Collect();
            Resources.UnloadUnusedAssets();
        });
    }

    /// <summary>
    /// Sets the JamMode pref and logs an analytics event named from the level index plus one and
    /// the round number, for example "track3_12_click" for level index 2 in round 12, before
    /// pushing the track menu.
    /// </summary>
    private void OpenLevel(int index)
    {
        MenuSystem ms = MonoSingleton<MenuSystem>.instance;

        JamRound jamRound = cachedJamRound.Get();
        JamRound.Level level = jamRound.levels[index];

        PlayerPrefs.SetInt("JamMode", 1);

        int numTheme = 1;

        string analyticsTrackName = String.Empty;

        numTheme += level.index;
        analyticsTrackName = "track" + numTheme + "_" + jamRound.roundNumber + "_click";

        TalkingData.logEvent(analyticsTrackName);
        Debug.Log(" _______________ analyticsTrackName=" + analyticsTrackName);

        JamTrack menu = ms.CreateMenu<JamTrack>();
        menu.Init(jamRound, index, isCurrentRound);
        ms.Push(menu);
    }

    /// <summary>
    /// The previous-week button is updated on every frame, even during transitions; nothing else
    /// runs while the menu system is transitioning.
    /// </summary>
    protected override void Update()
    {
        base.Update();

        // Disable the previousWeek button if a previous week would not be available
        previousWeekButton.gameObject.SetActive(hasPreviousWeek);

        if (MonoSingleton<MenuSystem>.instance.IsTransitioning())
        {
            return;
        }

        if (cachedJamRoundToOpen != null)
        {
            // We are in the process of refreshing a different CachedJamRound.
            cachedJamRoundToOpen.Poll();
            cachedJamRoundToOpenListener.Poll();
            return;
        }

        // Refresh is called every frame; the listener is polled right after it so results are
        // handled in the same frame.
        cachedJamRound.Refresh(cachedJamRoundListener);
        cachedJamRoundListener.Poll();

        JamRound jamRound = cachedJamRound.Get();

        JamRound.Phase phase = jamRound.GetPhaseFromCurrentTime();
        // A phase change with unchanged round data only rebuilds the buttons.
        if (jamRoundPhase != phase)
        {
            // Update the round screen (like the light green/dark green track backgrounds).
            jamRoundPhase = phase;
            UpdateRound();
        }

        UpdateTimeToNextJam();

        if (isCurrentRound)
        {
            var serverTime = TimeUtil.serverTimeAccurate;

            // If the round is closed, poll for new data until we're sure that the round is no longer closed.
            if (jamRound.isClosed && serverTime.HasValue && !TimeUtil.IsUpToDate(serverTime.Value, cachedJamRound.lastSaveTime, 5))
            {
                cachedJamRound.MarkOutOfDate();
            }

            JamDivision jamDivision = TurboNet.instance.jamManager.jamDivision;

            if (divisionNumber != jamDivision.division)
            {
                // Update the leaderboard summary if the division has changed.
                divisionNumber = jamDivision.division;
                leaderboardSummary.Refresh(jamRound.boardId);
            }

            if (jamDivision.isNewDivision)
            {
                // The flag is cleared and saved before the popup is shown, so one division change
                // shows the popup only once.
                jamDivision.isNewDivision = false;
                jamDivision.Save();

                if (jamDivision.division != jamDivision.previousDivision)
                {
                    // The player has moved to a new division, and the division will be different.
                    JamDivisionUpdate divisionUpdate = PopupSystem.instance.CreatePopup<JamDivisionUpdate>("JamDivisionUpdate");
                    divisionUpdate.Init(jamDivision.previousDivision, jamDivision.division);
                    PopupSystem.instance.Push(divisionUpdate);
                }
            }

            GameAchievements.CheckReachDivision(jamDivision);

            JamRoundNotification.CheckSendNotification(jamRound);
            GameAnalytics.SpendPremiumRounds(jamRound);

            int lastRoundNumber = (int)jamRound.roundNumber;

            // Stores the round number in GamePrefs and saves only when it differs from the stored
            // value.
            if(lastRoundNumber != GamePrefs.lastEnteredJamRound || GamePrefs.lastEnteredJamRound == null)
            {
                GamePrefs.lastEnteredJamRound = lastRoundNumber;
                GamePrefs.Save();
            }
        }

        if (leaderboardSummary.DidPlayerUploadNewScore())
        {
            leaderboardSummary.MarkOutOfDate();
        }

        CachedEvent evnt = GetEvent(jamRound, isCurrentRound);

        // Round is loaded only if all the user cached objects are up to date.
        bool isLoaded = true;
        // The spinner shows while the round, the leaderboard summary or the round's existing event
        // data is still loading, but never on top of the no-connection notice.
        isLoaded &= cachedJamRound.isUpToDate;
        isLoaded &= leaderboardSummary.IsUpToDate();

        if (evnt != null && evnt.HasItem() && evnt.Get().exists)
        {
            isLoaded &= TurboNet.instance.eventManager.IsAllEventDataLoaded(evnt.Get());
        }

        trackActivityIndicator.SetActive(!isLoaded && !noConnection.isVisible);
    }

    private void UpdateTimeToNextJam()
    {
        JamRound jamRound = cachedJamRound.Get();
        lblNextJam.text = jamRound.GetJamTimeText(isCurrentRound);
    }

    // Previous/Next week arrows.

    private bool hasPreviousWeek
    {
        get
        {
            JamRound jamRound = cachedJamRound.Get();
            return !string.IsNullOrEmpty(jamRound.previousRoundId) && jamRound.roundNumber > 1;
        }
    }

    void OnClickPreviousWeek(MenuButton.ClickEvent e)
    {

        GC.Collect();
        if (!this.hasPreviousWeek)
        {
            return;
        }

        JamRound jamRound = cachedJamRound.Get();

        string roundId = jamRound.previousRoundId;
        OpenJamRound(roundId, isPreviousRound: true);
    }

    void OnClickNextWeek(MenuButton.ClickEvent e)
    {
        GC.Collect();
        if (roundIdHistory.Count == 0)
        {
            return;
        }

        // Peeks instead of popping; the id is popped only once the round has actually opened.
        string roundId = roundIdHistory.Peek();
        OpenJamRound(roundId, isPreviousRound: false);
    }

    /// <summary>
    /// If the id is the jam manager's current round, a fresh current-round screen replaces this one
    /// and its new empty history drops the old stack. Otherwise a locally cached round opens at
    /// once, and a round not cached yet is fetched behind a cancellable activity popup.
    /// </summary>
    private void OpenJamRound(string roundId, bool isPreviousRound)
    {
        if (roundId == TurboNet.instance.jamManager.cachedJamRound.Get().id)
        {
            // We are opening the currently loaded round, so there is no need to open another jam main menu.
            JamMain jamMain = MonoSingleton<MenuSystem>.instance.CreateMenu<JamMain>();
            jamMain.InitWithCurrentRound();

            SwitchToMenu(jamMain);
            return;
        }

        // Open a new jam main menu.
        cachedJamRoundToOpen = new CachedJamRound(TurboNet.instance.jamManager.userCacheDirectory, roundId);

        if (cachedJamRoundToOpen.HasItem())
        {
            // The round is available locally, we do not need to wait to load the round.
            OpenJamRound(cachedJamRoundToOpen, isPreviousRound);
            return;
        }

        string activityPopupMessage = isPreviousRound ? (Language.Get("Loading Previous Week") + "...") :(Language.Get("Loading Next Week") + "...");
        // Cancelling drops the fetch state, so Update goes back to refreshing the shown round.
        ActivityPopup.Show(activityPopupMessage, popup =>
        {
            // Cancelled popup, reset state.
            cachedJamRoundToOpen = null;
            cachedJamRoundToOpenListener = null;
        });

        cachedJamRoundToOpenListener = new FileCacheListener((fileStatus, status, errorMessage) => {

            // The activity popup is closed first, before any result alert appears.
            MonoSingleton<PopupSystem>.instance.Pop();

            switch (status)
            {
                case FileCacheStatus.Success:
                    OpenJamRound(cachedJamRoundToOpen, isPreviousRound);
                    break;

                default:
                    if (isPreviousRound)
                    {
                        errorMessage = string.Empty;
                        // In the case of a previous week that fails to load, we just output a generic error message.
                        Alert.ShowError(Language.Get("Fail_load_previous_week"), errorMessage, Alert.Type.Ok, null);
                    }
                    else
                    {
                        errorMessage = string.Empty;
                        // In the case of the next week that fails to load, we remove the week from the history as well.
                       Alert.ShowError(Language.Get("Fail_load_next_week"), errorMessage, Alert.Type.Ok, (popup, action) =>
                        {
                            // A failed next week clears the whole history and leaves the jam
                            // screen.
                            roundIdHistory.Clear();
                            OnClickBack();
                        });
                    }
                    break;
            }

            // Done refreshing.
            cachedJamRoundToOpen = null;
            cachedJamRoundToOpenListener = null;
        });

        cachedJamRoundToOpen.RefreshNow(cachedJamRoundToOpenListener);
    }

    /// <summary>
    /// Going back pushes the shown round's id; going forward pops the id that OnClickNextWeek
    /// peeked. Viewing round 12 and going back to 11 pushes round 12's id; going forward from 11
    /// peeks and then pops it.
    /// </summary>
    private void OpenJamRound(CachedJamRound previousCachedJamRound, bool isPreviousRound)
    {
        MonoSingleton<MenuSystem>.instance.RestoreBackground();

        if (isPreviousRound)
        {
            roundIdHistory.Push(cachedJamRound.Get().id);
        }
        else
        {
            roundIdHistory.Pop();
        }

        JamMain jamMain = MonoSingleton<MenuSystem>.instance.CreateMenu<JamMain>();
        jamMain.InitWithPreviousRound(previousCachedJamRound, roundIdHistory);

        SwitchToMenu(jamMain);
    }

    private void SwitchToMenu(JamMain jamMain)
    {
        MenuSystem ms = MonoSingleton<MenuSystem>.instance;
        // Inserting at Count - 1 and then popping puts the new JamMain in this menu's place and
        // leaves the stack size unchanged.
        ms.Insert(jamMain, ms.Count - 1);
        ms.Pop();
    }
}
