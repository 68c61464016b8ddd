/*
 * Builds the division selection menu and its overall completion bar. Awake creates one
 * DivisionButton per division in Divisions.instance and sets staggered enter and exit animation
 * delays. Each OnEnable recounts flags and aces across every division, updates the buttons and
 * restarts the bar animation. Update runs that animation after a short delay. Clicking a button
 * stores the chosen division as Divisions.instance.currentDivision and pushes a TrackSelect menu,
 * but divisions past index 2 first go through the track checker.
 */
using UnityEngine;
using System.Collections.Generic;

public class DivisionSelect : Menu {
    [SerializeField]
    DivisionButton divisionButtonPrefab;

    [SerializeField]
    HelpArrow helpArrow;

    [SerializeField]
    Transform divisionsPanel;

    [SerializeField]
    float divisionSpacingX;

    [SerializeField]
    UISprite progressFill;

    [SerializeField]
    UILabel progressLabel;

    List<DivisionButton> divisionButtons;

    float progress;

    float animationProgress;


    /// <summary>
    /// Update uses this timer as a three-state switch: above zero it counts down the delay before
    /// the bar animates, below zero the bar is animating, and exactly zero means the bar has
    /// finished and is idle.
    /// </summary>
    float timer = 0.5f;

    /// <summary>
    /// Awake runs before the first OnEnable, so divisionButtons is filled before OnEnable walks it
    /// by index alongside Divisions.instance.divisions.
    /// </summary>
    void Awake() {
        var divisions = Divisions.instance.divisions;
        divisionButtons = new List<DivisionButton>();

        var menuStart = 0.0f;
        var timeMul = 0.075f;

        // This equals the longest button delay plus one step, so it grows with the number of
        // divisions: with 5 divisions it is 0.075 * 5 = 0.375 seconds.
        prevMenuAnimationDelay = timeMul * divisions.Count;

        for (var i = 0; i < divisions.Count; i++) {
            var button = Instantiate(divisionButtonPrefab) as DivisionButton;

            var menuButton = button.button;
            var t = menuButton.transform;
            var p = t.localPosition;
            p.x = Math.CenteredList(i, divisions.Count, divisionSpacingX);
            t.localPosition = p;

            menuButton.clickTarget = this;
            // The button index is stored as a string argument and parsed back with int.Parse in
            // OnClickDivision, which is how a click is mapped to a division.
            menuButton.arguments.Add( i.ToString() );
            GameObjectTools.AddChild(divisionsPanel, button.transform);

            var panel = divisionsPanel.GetComponent<UIPanel>();
            panel.Refresh();

            var anim = button.GetComponent<MenuAnimation>();
            // Enter delays rise with the index while exit delays fall. With 4 divisions, button 0
            // enters at 0 and exits at 0.225, and button 3 enters at 0.225 and exits at 0. Buttons
            // therefore come in from the left and leave from the right.
            anim.SetDelays(menuStart + timeMul * i, menuStart + timeMul * (divisions.Count-1-i));

            divisionButtons.Add(button);

            // The help arrow is parented only to the first button, which is also the division
            // DoNextMenu opens.
            if (i == 0 && helpArrow != null) {
                GameObjectTools.AddChild(menuButton.transform, helpArrow.transform);
                helpArrow.SetTargetButton(menuButton);
            }

            button.gameObject.SetActive(true);
        }
    }

    /// <summary>
    /// The counts are redone on every enable, so returning from a track menu shows fresh progress.
    /// </summary>
    void OnEnable() {
        int collected = 0;
        int collectable = 0;
        var div = Divisions.instance;
        for (var i = 0; i < divisionButtons.Count; i++) {
            var d = div.divisions[i];
            var button = divisionButtons[i];
            div.CheckDivisionUnlocked(null, false, false, false, false, d);
            int numFlags, numAces;
            d.CountCompletedTracks(out numFlags, out numAces);
            collected += numFlags;
            collected += numAces;
            button.UpdateStatus(d, numFlags, numAces);
            // Each track can give one flag and one ace, so it adds two collectables. For example,
            // 3 divisions of 10 tracks give 60, and 30 flags plus 15 aces make progress 45 / 60 =
            // 0.75.
            collectable += d.tracks.Count*2;
        }

        progress = (float)collected / (float)collectable;
        progressFill.fillAmount = 0;
        progressLabel.text = "0%";
        // The animation starts at 0.1 and not 0 because Update divides progress by
        // animationProgress.
        animationProgress = 0.1f;

        timer = 0.5f;
    }

    /// <summary>
    /// Once the 0.5 second delay drops the timer below zero, the bar climbs toward progress a
    /// little each frame. It then snaps to the exact value and sets timer to 0 so it stops.
    /// </summary>
    protected override void Update() {
        if (timer > 0) {
            timer -= Time.deltaTime;
        } else if (timer < 0.0f) {
            if (animationProgress < progress) {
                progressFill.fillAmount = animationProgress;
                progressLabel.text = "" + (int)(100*animationProgress) + "% ";

                // The step shrinks as the bar nears its target but never drops below 0.005. With
                // progress 0.8 and animationProgress 0.1 at dt 0.016, the step is 0.016 * 0.5 * (8
                // - 0.95) ≈ 0.056. Near the end, progress / animationProgress is close to 1, so
                // 0.025 * dt falls below the 0.005 floor.
                animationProgress += Mathf.Max (0.005f, Time.deltaTime * 0.5f * (progress / animationProgress - 0.95f));
            } else {
                progressFill.fillAmount = progress;
                progressLabel.text = "" + (int)(100*progress) + "% ";
                animationProgress = progress;
                timer = 0.0f;
            }
        }
    }

    public override void OnEnter() {
    }

    void OnClickDivision(MenuButton.ClickEvent e) {
        ClickDivision(int.Parse(e.arguments[0]));
    }

    void ClickDivision(int index) {
        var divisions = Divisions.instance;
        var division = divisions.divisions[ index ];
        // Divisions 0 to 2 open right away. Later ones open TrackSelect only from the success
        // callback of trackChecker.CheckDivision, and a failure shows the DownloadTrackFail alert
        // instead.
        if (index > 2) {
            TurboNet.instance.trackChecker.CheckDivision(division, () => {
                divisions.currentDivision = division;
                var trackMenu = MenuSystem.instance.CreateMenu<TrackSelect>();
                MenuSystem.instance.Push(trackMenu);
            }, (msg) => {
                Alert.ShowError(Language.Get("DownloadTrackFail"), "", Alert.Type.Ok);
            }, () => {});
        } else {
            divisions.currentDivision = division;

            var trackMenu = MenuSystem.instance.CreateMenu<TrackSelect>();
            MenuSystem.instance.Push(trackMenu);
        }
    }

    protected override void DoContextMenu() {
        MenuSystem.instance.Push("Options");
    }

    /// <summary>
    /// The next-menu action behaves like a click on the first division.
    /// </summary>
    protected override void DoNextMenu() {
        ClickDivision(0);
    }
}
