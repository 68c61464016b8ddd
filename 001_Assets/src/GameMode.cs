/*
 * Drives the game mode menu. Start turns jam mode off, shows completed flags and aces out of the
 * total track count, and settles whether the third mode button (goGumblerButton) appears. If that
 * button is hidden, the career and time attack buttons move to their two-button positions. The
 * career and time attack handlers record the chosen mode in the static chosenMode before pushing a
 * DivisionSelect menu. The third button either launches that app directly or first asks the player
 * in a yes/no popup.
 */
using UnityEngine;
using System.Text;

public class GameMode : Menu {
    [SerializeField]
    UILabel labelFlags;

    [SerializeField]
    UILabel labelAces;

    [SerializeField]
    GameObject goCareerButton;

    [SerializeField]
    GameObject goTimeAttackButton;

    [SerializeField]
    GameObject goGumblerButton;

    /// <summary>
    /// Being static, this value stays set after the menu closes, so the last choice made here
    /// remains readable through GameMode.chosenMode.
    /// </summary>
    public static GameSystem.GameMode chosenMode = GameSystem.GameMode.Career;

    [SerializeField]
    GameObject pointCareer;
    [SerializeField]
    GameObject pointTimeAttack;

    protected override void Start () {
        // The JamMode preference is reset to 0 here and again in the career and time attack
        // handlers. OnClickGumbler does not reset it.
        PlayerPrefs.SetInt("JamMode", 0);

        var divisions = Divisions.instance;
        var config = Config.instance;
        int flags, aces;
        divisions.CountCompletedTracks(out flags, out aces);

        var numTracks = divisions.NumTracks;
        labelFlags.text = string.Format( "{0}/{1}", flags, numTracks );
        labelAces.text  = string.Format( "{0}/{1}", aces,  numTracks );

        // A forced-off A/B flag always wins. Otherwise the test can only switch the button on,
        // never off.
        if (GameABTests.gumblerForceDisabled) {
            config.enableGumblerButton = false;
        } else if (!config.enableGumblerButton && GameABTests.gumblerEnabled) {
            config.enableGumblerButton = true;
        }

        var hasGumbler = false;

        // Both the helper's own enabled state and the config flag must be true for the button to
        // appear.
        hasGumbler = MonoSingleton<GumblerHelper>.instance.isGumblerEnabled && Config.instance.enableGumblerButton;

        if (!hasGumbler) {
            goGumblerButton.SetActive(false);
            // pointCareer and pointTimeAttack act only as position markers for the layout without
            // the third button.
            goCareerButton.transform.localPosition    = pointCareer.transform.localPosition;
            goTimeAttackButton.transform.localPosition = pointTimeAttack.transform.localPosition;
        }
    }

    void OnClickCareer() {
        PlayerPrefs.SetInt("JamMode", 0);

        var menuSystem = MonoSingleton<MenuSystem>.instance;
        var divisionMenu = menuSystem.CreateMenu<DivisionSelect>();
        chosenMode = GameSystem.GameMode.Career;
        menuSystem.Push(divisionMenu);
    }

    void OnClickTimeAttack() {
        PlayerPrefs.SetInt("JamMode", 0);

        var menuSystem = MonoSingleton<MenuSystem>.instance;
        var divisionMenu = menuSystem.CreateMenu<DivisionSelect>();
        chosenMode = GameSystem.GameMode.ReplayAttack;
        menuSystem.Push(divisionMenu);
    }

    void OnClickGumbler() {
        var hasPlayedGumbler = MonoSingleton<GumblerHelper>.instance.hasPlayedAGumblerRace;
        var hasSeenGumblerPopup = MonoSingleton<GumblerHelper>.instance.hasSeenOpenGumblerPopup;
        
        // Only a player who has both played a race there and already accepted the popup skips
        // straight to launching the app.
        if (hasPlayedGumbler == true && hasSeenGumblerPopup == true) {
            Gumbler.startOrInstallGumbler();
        }
        else {
            var hasInstalledGumbler = Gumbler.hasGumblerInstalled();
            var isiOS = false;
            var isAndroid = false;

            // isAndroid is set to true and isiOS stays false, so the install message takes the
            // isAndroid branch.
            isAndroid = true;

            var sb = new StringBuilder("Challenge friends and other players for real money in Mad Skills MX 2, with the Gumbler app.");


            if (hasInstalledGumbler) {
                sb.AppendLine();
                sb.AppendLine();
                sb.Append("Would you like to open Gumbler now?");
            }
            else {
                sb.AppendLine();
                sb.AppendLine();
                sb.Append("Would you like to download Gumbler for free from");

                if (isiOS) {
                    sb.Append(" the App Store?");
                }
                else if (isAndroid) {
                    sb.Append(" Google Play?");
                }
            }

            Alert.Show("Money Challenge", sb.ToString(), Alert.Type.YesNo, (popup, action) => {
                // Only the matching action records that the popup was seen and launches the app.
                // Any other answer leaves the flag unset, so the popup appears again on the next
                // click.
                if (action == "是"){ 
                    MonoSingleton<GumblerHelper>.instance.hasSeenOpenGumblerPopup = true;
                    Gumbler.startOrInstallGumbler();
                }
            });
        }
    }

    protected override void DoContextMenu() {
        MonoSingleton<MenuSystem>.instance.Push("Options");
    }

    protected override void DoNextMenu() {
        OnClickCareer();
    }
}
