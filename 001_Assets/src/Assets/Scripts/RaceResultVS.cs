/*
 * Shows the end-of-race results screen in one of two layouts. The head-to-head Init fills fixed
 * labels for the player and at most one opponent. The ranked Init clones a row template once per
 * entrant. Both then build the speech-bubble and tweet text from GameSystem and LogicSystem state:
 * they pick a template key from game mode, result and opponents, load it from tweetTemplates.json
 * and fill its placeholders. Update polls picture downloads and Twitter login, reveals the buttons
 * once the level is finished, and maps Restart/Accelerate input. RaceResults holds the exit,
 * restart and next-track flows, some of which rewrite the stashed menu history before restoring
 * it.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

public class RaceResultVS : Menu
{
    /// <summary>
    /// One entrant for the ranked Init. time is nullable and is passed to FormatTime with "N/A" as
    /// the fallback text.
    /// </summary>
    public class Score
    {
        public float? time;
        public string name;
        public Profile profile;
    }


    [SerializeField]
    UILabel lblBigTrackName;
    [SerializeField]
    UILabel lblTrackName;
    [SerializeField]
    UILabel lblYourName;
    [SerializeField]
    UILabel lblYourTime;
    [SerializeField]
    UILabel lblTheirName;
    [SerializeField]
    UILabel lblTheirTime;
    [SerializeField]
    UILabel lblInputText;
    [SerializeField]
    UILabel lblResultText;

    [SerializeField]
    UISprite lblVs;
    [SerializeField]
    UISprite vsFrame;

    [SerializeField]
    UIInput input;

    [SerializeField]
    GameObject buttonAnimations;
    [SerializeField]
    MenuButton exitToMenuButton;
    [SerializeField]
    MenuButton restartButton;
    [SerializeField]
    MenuButton tweetButton;
    [SerializeField]
    GameObject bike;
    [SerializeField]
    GameObject wonBackground;
    [SerializeField]
    GameObject lostBackground;
    [SerializeField]
    GameObject tweetSpeechBubble;
    /// <summary>
    /// Assigned by SetSpeechBubbleText from the collider that NGUITools adds to the bubble, then
    /// resized to match the bubble background.
    /// </summary>
    BoxCollider tweetCollider;

    [SerializeField]
    GameObject panelObject;
    /// <summary>
    /// The ranked Init reassigns this field to each new clone. After that call it refers to the
    /// last row rather than the scene template, and any later cloning starts from that row.
    /// </summary>
    [SerializeField]
    RaceResultVsScore scoreTemplate;

    [SerializeField]
    GameObject eventNode;

    /// <summary>
    /// Only the first three places get their own rank colour; every later place shares color_4th.
    /// </summary>
    [SerializeField]
    Color color_1st;
    [SerializeField]
    Color color_2nd;
    [SerializeField]
    Color color_3rd;
    [SerializeField]
    Color color_4th;
    /// <summary>
    /// field1 and field2 alternate row backgrounds by even and odd index, and fieldMe replaces
    /// either on the local player's row.
    /// </summary>
    [SerializeField]
    Color field1;
    [SerializeField]
    Color field2;
    [SerializeField]
    Color fieldMe;

    TwitterSDKLogin twitterLoginDialog;
    ProfilePictureDownloader pictureGetter;

    /// <summary>
    /// Cleared in OnEnter and set in Update once no touches are down, so a touch still held from
    /// the race can't fire OnClickTweet.
    /// </summary>
    bool twitterButtonEnabled;

    /// <summary>
    /// Hidden until Update sees LogicSystem.levelFinished and plays the push-in animation.
    /// </summary>
    void Awake()
    {
        buttonAnimations.SetActive(false);
    }

    /// <summary>
    /// won picks the bike, background and result text. An empty or null rightName hides the
    /// opponent labels and the vs graphics. The bubble is filled only when a LogicSystem exists and
    /// has a player time, because SetSpeechBubbleText reads playerTime.Value.
    /// </summary>
    public void Init(string leftName, string leftScore, string rightName, string rightScore, bool playingAgainstSelf, bool won)
    {
        LogicSystem logicSystem = MonoSingleton<LogicSystem>.weakInstance;
        Debug.Log("---------------------------------false-------");

        // PlayerPrefs.GetInt returns 0 for a missing key, so the rockets object is shown on a loss
        // both when JamMode is 0 and when it was never stored.
        if (PlayerPrefs.GetInt("JamMode") == 0 && !won)
        {
            Debug.Log("---------------------------------");
            rockets.SetActive(!won);
        }

        bike.SetActive(won);
        wonBackground.SetActive(won);
        lostBackground.SetActive(!won);

        lblResultText.text = won ? Language.Get("YOUWON") : Language.Get("YOULOST");

        lblYourName.text = leftName;
        lblYourTime.text = leftScore;

        lblTheirName.text = rightName;
        lblTheirTime.text = rightScore;
        // The prompt names the opponent, but SetupSmacktalk hides the input right after, so it
        // stays hidden.
        lblInputText.text = string.Format("Say something to {0}!", rightName);
        lblInputText.MarkAsChanged();

        lblTrackName.text = MonoSingleton<GameSystem>.instance.currentTrackDescriptor.name;

        bool hasPlayer2 = !string.IsNullOrEmpty(rightName);

        lblTheirName.gameObject.SetActive(hasPlayer2);
        lblTheirTime.gameObject.SetActive(hasPlayer2);
        lblVs.gameObject.SetActive(hasPlayer2);
        vsFrame.gameObject.SetActive(hasPlayer2);

        // The template row and the big track name belong only to the ranked layout.
        scoreTemplate.gameObject.SetActive(false);
        lblBigTrackName.gameObject.SetActive(false);

        SetupSmacktalk();

        if (logicSystem)
        {
            if (logicSystem.playerTime != null)
            {
                SetSpeechBubbleText();
            }
        }
    }

    /// <summary>
    /// scores must be in finishing order, with index 0 in first place. indexOfMe marks the local
    /// player's row; -1 marks none.
    /// </summary>
    public void Init(RaceResultVS.Score[] scores, int indexOfMe = -1)
    {
        Debug.Log("---------------------------------success-------");

        bike.SetActive(true);

        // The lost background is used only when "me" is last and not also first. With 4 scores and
        // indexOfMe 3 the result is lost. With one score and indexOfMe 0 it is won. An empty array
        // with the default -1 gives -1 == -1 and -1 != 0, so it is lost.
        bool iLost = indexOfMe == scores.Length - 1 && indexOfMe != 0;
        wonBackground.SetActive(!iLost);
        lostBackground.SetActive(iLost);

        lblResultText.gameObject.SetActive(false);

        lblYourName.gameObject.SetActive(false);
        lblYourTime.gameObject.SetActive(false);
        lblTheirName.gameObject.SetActive(false);
        lblTheirTime.gameObject.SetActive(false);
        lblTheirName.gameObject.SetActive(false);
        lblTheirTime.gameObject.SetActive(false);
        lblVs.gameObject.SetActive(false);
        vsFrame.gameObject.SetActive(false);
        lblTrackName.gameObject.SetActive(false);

        // A new downloader is made per call. Update polls it each frame, which is what lets the
        // download callbacks run.
        pictureGetter = new ProfilePictureDownloader();

        // topRunnerHeight shifts every row by two row heights. For 4 rows of height 40, i=0 sits
        // at y=(3-0-2)*40=40, i=1 at 0, i=2 at -40 and i=3 at -80. Rows go down the screen with
        // first place on top.
        float height = scoreTemplate.bg.height;
        int topRunnerHeight = 2;

        for (int i = 0; i < scores.Length; i++)
        {
            RaceResultVS.Score score = scores[i];

            // Row 0 reuses the scene template itself. Each later row clones the previous row (the
            // current scoreTemplate) and is parented under panelObject.
            if (i > 0)
            {
                GameObject scoreObject = (GameObject)GameObject.Instantiate(scoreTemplate.gameObject);
                GameObjectTools.AddChild(panelObject.transform, scoreObject.transform);
                scoreTemplate = scoreObject.GetComponent<RaceResultVsScore>();
            }

            scoreTemplate.gameObject.SetActive(true);

            scoreTemplate.rank.text = string.Format("{0}", i + 1);
            scoreTemplate.name.text = score.name;
            scoreTemplate.time.text = RaceTimeUtil.FormatTime(score.time, "N/A");

            scoreTemplate.offset.transform.localPosition = new Vector2(0, ((scores.Length - 1) - i - topRunnerHeight) * height);

            if (i == indexOfMe)
            {
                scoreTemplate.bg.color = fieldMe;
                scoreTemplate.name.color = Color.black;
                scoreTemplate.time.color = Color.black;
            }
            else
            {
                // Even indexes use field1 and odd indexes use field2. The branch above overrides
                // both for the local player's row.
                scoreTemplate.bg.color = i % 2 == 0 ? field1 : field2;
                scoreTemplate.name.color = Color.white;
                scoreTemplate.time.color = Color.white;
            }

            if (i == 0)
            {
                scoreTemplate.rankBG.color = color_1st;
            }
            else if (i == 1)
            {
                scoreTemplate.rankBG.color = color_2nd;
            }
            else if (i == 2)
            {
                scoreTemplate.rankBG.color = color_3rd;
            }
            else
            {
                scoreTemplate.rankBG.color = color_4th;
            }

            // Copied to a local declared inside the loop so the download callback writes to this
            // row's sprite, even after the scoreTemplate field has moved on to later rows.
            UISprite rawImage = scoreTemplate.pic;

            // A download is started only for profiles that report a picture. A null texture leaves
            // the sprite unchanged, and errors are only logged as warnings.
            if (score.profile.hasPicture)
            {
                pictureGetter.Download(score.profile, texture =>
                {
                    if (texture != null)
                    {
                        ProfilePictureDownloader.SetPicture(texture, rawImage);
                    }
                }, msg =>
                {
                    Debug.LogWarning(msg);
                });
            }
        }

        lblBigTrackName.text = MonoSingleton<GameSystem>.instance.currentTrackDescriptor.name;

        SetupSmacktalk();

        // Unlike the head-to-head Init, this call is unconditional.
        SetSpeechBubbleText();
    }

    /// <summary>
    /// Only hides the text input; nothing else sets up smack talk here.
    /// </summary>
    void SetupSmacktalk()
    {
        input.gameObject.SetActive(false);
    }

    /// <summary>
    /// Overridden with an empty body, so back input does nothing on this screen.
    /// </summary>
    protected override void DoBack()
    {
    }

    void OnSubmit(string inputString)
    {
        Debug.Log("Says something: " + inputString);
    }

    protected override void Update()
    {
        base.Update();

        if (pictureGetter != null)
        {
            pictureGetter.Poll();
        }

        if (!twitterButtonEnabled && Input.touchCount == 0)
        {
            twitterButtonEnabled = true;
        }

        // Show buttons
        if (MonoSingleton<GameSystem>.hasInstance)
        {
            // The activeSelf check makes the reveal animation start once, not every frame while
            // levelFinished stays true.
            if (MonoSingleton<LogicSystem>.instance.levelFinished && !buttonAnimations.activeSelf)
            {
                buttonAnimations.SetActive(true);
                MenuAnimation.PlayAnimations(buttonAnimations, MenuAnimation.Direction.PushIn, 0f, null);
            }
        }

        // The login dialog is polled every frame so its success, cancel and error callbacks in
        // OnClickTweet get delivered.
        if (twitterLoginDialog != null)
        {
            twitterLoginDialog.Poll();
        }

        // Disable if transitioning
        if (!MonoSingleton<MenuSystem>.instance.IsTransitioning())
        {
            // Restart and Accelerate act as shortcuts for the restart and next buttons. They are
            // ignored while a menu transition runs, so they don't act on a menu that is leaving.
            if (Drasania.Input.GetButton("Restart"))
            {
                OnClickRestart();
            }

            if (Drasania.Input.GetButton("Accelerate"))
            {
                OnClickNext();
            }
        }
    }

    public override void OnEnter()
    {
        base.OnEnter();

        // Resetting here makes Update wait again for all touches to lift before tweeting is
        // allowed.
        twitterButtonEnabled = false;

        if (MonoSingleton<GameSystem>.hasInstance && MonoSingleton<GameSystem>.instance.gameMode == GameSystem.GameMode.Jam)
        {
            SetupEvent();
        }
    }

    /// <summary>
    /// Adds a logo under eventNode only when the current event atlas exists and contains
    /// "jam_logo". The logo becomes a button only when a current event is cached; clicking it opens
    /// the event's "jam_url" text when that is non-empty.
    /// </summary>
    void SetupEvent()
    {
        Drasania.Net.EventManager eventManager = MonoSingleton<TurboNet>.instance.eventManager;

        UIAtlas atlas = eventManager.GetCurrentAtlas();
        if (atlas != null)
        {
            UISpriteData spriteData = atlas.GetSprite("jam_logo");
            if (spriteData != null)
            {
                // Create Logo.
                GameObject logoObject = new GameObject("EventLogo");
                logoObject.layer = LayerMask.NameToLayer("Menu");
                logoObject.transform.parent = eventNode.transform;

                UISprite logoSprite = logoObject.AddComponent<UISprite>();
                logoSprite.atlas = atlas;
                logoSprite.spriteName = "jam_logo";
                // MakePixelPerfect sets the native size first, and the platform helper then scales
                // that width and height.
                logoSprite.MakePixelPerfect();
                logoSprite.depth = 5;
                logoSprite.pivot = UIWidget.Pivot.Bottom;
                logoSprite.width = Platform.GetMenuWidgetSize(logoSprite.width);
                logoSprite.height = Platform.GetMenuWidgetSize(logoSprite.height);

                Drasania.Net.Event ev = eventManager.cachedCurrentEvent.Get();
                if (ev != null)
                {
                    BoxCollider logoCollider = logoObject.AddComponent<BoxCollider>();
                    logoCollider.isTrigger = true;
                    // With a Bottom pivot the sprite extends upward from its origin, so the
                    // collider centre is raised by half the height to cover it.
                    logoCollider.center = new Vector3(0, logoSprite.height * 0.5f, 0);
                    logoCollider.size = new Vector2(logoSprite.width, logoSprite.height);

                    UIButton logoButton = logoObject.AddComponent<UIButton>();
                    // Default, disabled and hover share white so that only pressing tints the
                    // logo; duration 0 makes the tint instant.
                    logoButton.defaultColor = logoButton.disabledColor = logoButton.hover = Color.white;
                    logoButton.pressed = Drasania.Net.EventConstants.eventLogoPressedColor;
                    logoButton.duration = 0;
                    logoButton.onClick.Add(new EventDelegate(delegate {
                        string url = null;
                        ev.texts.TryGetValue("jam_url", out url);
                        if (!string.IsNullOrEmpty(url))
                        {
                            Application.OpenURL(url);
                        }
                    }));

                    logoSprite.color = Color.white;
                }

                logoObject.transform.localPosition = Vector3.zero;
            }
        }
    }

    /// <summary>
    /// Loads the config from the app content path and returns the entry for key, or an empty
    /// string. When a "tail" entry exists it is appended after a space. Any exception is logged,
    /// and whatever template held by then is returned.
    /// </summary>
    string GetTweetTemplate(string key)
    {
        string basePath = Paths.AppContentDataPath;
        string filename = "tweetTemplates.json";

        string template = string.Empty;

        try
        {
            MutableDictionary config = new MutableDictionary(System.IO.Path.Combine(basePath, filename));
            template = config[key].WithDefault(template);

            if (config.HasKey("tail"))
            {
                template = template + " " + ((string)config["tail"]);
            }
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }

        return template;
    }

    static string GetOpponentNameForTwitter(OpponentDetails opponent, bool opponentHasTwitter)
    {
        return opponentHasTwitter ? "@" + opponent.profile.twitterHandle : opponent.name;
    }

    /// <summary>
    /// The key is built from parts. Career, won, not racing an ace gives "won against standard ai
    /// in career". ReplayAttack, lost, opponent with a handle gives "lost against other player who
    /// has twitter in career". Jam with three opponents, beating two, gives "middle against
    /// multiple opponents in jam". Other modes keep only "won " or "lost ".
    /// </summary>
    void SetSpeechBubbleText()
    {
        if (MonoSingleton<GameSystem>.hasInstance)
        {
            GameSystem gs = MonoSingleton<GameSystem>.instance;
            LogicSystem logicSystem = MonoSingleton<LogicSystem>.instance;

            bool won = gs.didPlayerWin;
            bool playingAgainstSelf = gs.isPlayingAgainstMyself;

            // Taken from the single gs.opponent and used as format argument {5}, separately from
            // the per-opponent lists below.
            bool opponentHasTwitter = false;
            string opponentName = string.Empty;
            if (gs.opponent != null)
            {
                opponentHasTwitter = !string.IsNullOrEmpty(gs.opponent.profile.twitterHandle);
                opponentName = GetOpponentNameForTwitter(gs.opponent, opponentHasTwitter);
            }

            string key = won ? "won " : "lost ";

            int opponentCount = gs.opponents.Length;
            List<string> peopleGotAhead = new List<string>();
            List<string> peopleGotBehind = new List<string>();

            // Assumes replayBikes is indexed in step with opponents. A strictly faster player time
            // puts the opponent in peopleGotAhead; ties and slower times go to peopleGotBehind. A
            // null playerTime makes every comparison false, so all opponents go behind.
            for (int i = 0; i < opponentCount; i++)
            {
                float opponentTime = gs.replayBikes[i].replay.opponentFinishTime;

                bool hasTwitter = !string.IsNullOrEmpty(gs.opponents[i].profile.twitterHandle);
                string name = GetOpponentNameForTwitter(gs.opponents[i], hasTwitter);

                if (logicSystem.playerTime < opponentTime)
                {
                    peopleGotAhead.Add(name);
                }
                else
                {
                    peopleGotBehind.Add(name);
                }
            }

            // Coloured versions feed the on-screen bubble; the uncoloured ones feed the tweet.
            string aggregatedWonAgaintsNames = MakeAggregatedString(peopleGotAhead, "[009999]", "[-]");
            string aggregatedLostAgaintsNames = MakeAggregatedString(peopleGotBehind, "[009999]", "[-]");
            string aggregatedWonAgaintsNamesNoColor = MakeAggregatedString(peopleGotAhead);
            string aggregatedLostAgaintsNamesNoColor = MakeAggregatedString(peopleGotBehind);

            // Checks run in order. In Career, the ace flag alone decides, so the
            // playingAgainstSelf branch is reached only in ReplayAttack.
            if (gs.gameMode == GameSystem.GameMode.Career || gs.gameMode == GameSystem.GameMode.ReplayAttack)
            {
                bool careerModeAgainstStandardAi = gs.gameMode == GameSystem.GameMode.Career && !gs.isRacingAce;
                bool careerModeAgainstAce = gs.gameMode == GameSystem.GameMode.Career && gs.isRacingAce;
                bool replayModeAgainstOtherPlayer = gs.gameMode == GameSystem.GameMode.ReplayAttack;

                if (careerModeAgainstStandardAi)
                {
                    key += "against standard ai ";
                }
                else if (careerModeAgainstAce)
                {
                    key += "against ace ";
                }
                else if (playingAgainstSelf)
                {
                    key += "against myself ";
                }
                else if (replayModeAgainstOtherPlayer)
                {
                    key += "against other player ";

                    if (opponentHasTwitter)
                    {
                        key += "who has twitter ";
                    }
                }

                key += "in career";
            }
            else if (gs.gameMode == GameSystem.GameMode.Jam)
            {
                if (playingAgainstSelf)
                {
                    key += "against myself ";
                }
                else if (gs.opponents.Length > 1)
                {
                    // With several opponents the "won "/"lost " prefix is dropped and the split
                    // decides instead. No opponent ahead of the player gives "won", beating nobody
                    // gives "lost", and anything else gives "middle".
                    key = string.Empty;

                    if (peopleGotBehind.Count == 0)
                    {
                        key += "won against ";
                    }
                    else if (peopleGotAhead.Count == 0)
                    {
                        key += "lost against ";
                    }
                    else
                    {
                        key += "middle against ";
                    }

                    key += "multiple opponents ";
                }
                else
                {
                    key += "against other player ";

                    if (opponentHasTwitter)
                    {
                        key += "who has twitter ";
                    }
                }

                key += "in jam";
            }

            string template = GetTweetTemplate(key);

            string trackName = gs.currentTrackDescriptor.name;

            string playerTime = RaceTimeUtil.FormatTime(logicSystem.playerTime, "N/A");

            // A null winTime counts as 0. With playerTime 62.5 and winTime 60.0, diff is 2.5.
            float diff = Mathf.Abs(logicSystem.playerTime.Value - logicSystem.winTime.GetValueOrDefault());

            string bubbleTemplate = template;
            // Names are substituted before string.Format. The format arguments are {0}/{1} colour
            // markup open and close, {2} the track hashtag, {3} the formatted time, {4} diff and
            // {5} opponentName. A track named "Sand Pit 2" becomes "#sandpit2".
            bubbleTemplate = bubbleTemplate.Replace("[wonagainstnames]", aggregatedWonAgaintsNames);
            bubbleTemplate = bubbleTemplate.Replace("[lostagainstnames]", aggregatedLostAgaintsNames);
            string bubbleText = string.Format(bubbleTemplate, "[009999]", "[-]", "#" + MakeTwitterFriendly(trackName), playerTime, diff, opponentName);

            string tweetTemplate = GetTweetTemplate(key);
            tweetTemplate = tweetTemplate.Replace("[wonagainstnames]", aggregatedWonAgaintsNamesNoColor);
            tweetTemplate = tweetTemplate.Replace("[lostagainstnames]", aggregatedLostAgaintsNamesNoColor);
            // The tweet uses the same template with empty strings for {0} and {1}, so it carries
            // no colour markup.
            string tweetText = string.Format(tweetTemplate, string.Empty, string.Empty, "#" + MakeTwitterFriendly(trackName), playerTime, diff, opponentName);

            SetSpeechBubbleText(tweetText, bubbleText, won);
        }
    }

    /// <summary>
    /// Joins names with commas and an " and " before the last one, wrapping each name in prefix and
    /// suffix. ["a","b","c"] gives "a, b and c", ["a","b"] gives "a and b", one name is returned
    /// alone, and an empty list gives "".
    /// </summary>
    string MakeAggregatedString(List<string> list, string prefix = "", string suffix = "")
    {
        string result = string.Empty;
        for (int i = 0; i < list.Count; i++)
        {
            if (i > 0 && i == list.Count - 1)
            {
                result += " and ";
            }
            else if (i > 0)
            {
                result += ", ";
            }

            result = result + prefix + list[i] + suffix;
        }
        return result;
    }

    /// <summary>
    /// Lowercases and keeps only letters and digits, dropping spaces and punctuation so the result
    /// can follow "#".
    /// </summary>
    string MakeTwitterFriendly(string text)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < text.Count(); i++)
        {
            char c = char.ToLower(text[i]);
            if (char.IsLetterOrDigit(c))
            {
                sb.Append(c);
            }
        }
        return sb.ToString();
    }

    /// <summary>
    /// Uses the first label, sprite and button found under the bubble, including inactive ones. The
    /// label shows the coloured text. Both the bubble's button and the screen's tweetButton get the
    /// plain text as argument 0, which OnClickTweet reads. The bubble is shown only on a win.
    /// </summary>
    void SetSpeechBubbleText(string text, string formatedText, bool won)
    {
        UILabel[] textBuffer = tweetSpeechBubble.GetComponentsInChildren<UILabel>(true);
        UILabel lbl = textBuffer[0];

        UISprite[] bgBuffer = tweetSpeechBubble.GetComponentsInChildren<UISprite>(true);
        UISprite bg = bgBuffer[0];

        MenuButton[] tweetBuffer = tweetSpeechBubble.GetComponentsInChildren<MenuButton>(true);
        MenuButton tweetButton = tweetBuffer[0];

        Vector4 border = bg.border * (1f / Platform.textureScale);

        Transform lblTrans = lbl.transform;

        lbl.text = formatedText;

        tweetButton.functionName = "OnClickTweet";
        tweetButton.SetArgument(0, text);
        this.tweetButton.SetArgument(0, text);
        tweetSpeechBubble.SetActive(won);

        float offset = 8f;

        lblTrans.localPosition = new Vector3(border.w, border.y - offset, lblTrans.localPosition.z);

        Vector3 lblTranslation = lblTrans.localPosition;

        Vector2 size = lbl.printedSize;
        border.x = border.z;
        // The background grows to the printed text size plus borders. With printed size (200,40)
        // and scaled border (4,6,10,12), border.x becomes 10 and the label sits at (12,-2). Width
        // is 200+20+(12-10)=222 and height is 40+18+(-2-6)=50.
        size.x += (border.x + border.z) + (lblTranslation.x - border.x);
        size.y += (border.y + border.w) + (lblTranslation.y - border.y);

        bg.width = Mathf.RoundToInt(size.x);
        bg.height = Mathf.RoundToInt(size.y);

        NGUITools.AddWidgetCollider(tweetSpeechBubble);

        BoxCollider[] bcBuffer = tweetSpeechBubble.GetComponentsInChildren<BoxCollider>(true);

        if (bcBuffer.Length > 0)
        {
            tweetCollider = bcBuffer[0];

            // Subtracting the difference makes the collider's x and y exactly equal to the
            // background size, keeping its z.
            Vector2 sizeDiff = new Vector2(tweetCollider.size.x - bg.width, tweetCollider.size.y - bg.height);
            Vector3 colliderSize = tweetCollider.size;
            colliderSize.x -= sizeDiff.x;
            colliderSize.y -= sizeDiff.y;
            tweetCollider.size = colliderSize;

            Vector3 colliderPosition = tweetCollider.center;
            // Centring at half the size puts the collider's corner at the widget origin.
            colliderPosition.x = tweetCollider.size.x / 2f;
            colliderPosition.y = tweetCollider.size.y / 2f;
            tweetCollider.center = colliderPosition;
        }
    }

    void OnClickTweet(MenuButton.ClickEvent evnt)
    {
        Analytics analytics = MonoSingleton<Analytics>.instance;

        PopupSystem popupSystem = MonoSingleton<PopupSystem>.instance;
        string tweetText = evnt.arguments[0];

        // The click is dropped until Update has seen every touch lift since OnEnter.
        if (!twitterButtonEnabled)
        {
            return;
        }

        // The composer is used when available. Otherwise a logged-in user gets the TweetPopup.
        // Otherwise login is started, and on success OnClickTweet is called again with the same
        // event so it can take the popup branch. Cancel and error only close the activity popup,
        // and error also shows an alert.
        if (TwitterSDK.CanIOSUserTweet())
        {
            TwitterSDK.ShowIOSTweetComposer(tweetText);
        }
        else if (TwitterSDK.IsLoggedIn())
        {
            TweetPopup popup = popupSystem.CreatePopup<TweetPopup>("TweetPopup");
            popup.Init(tweetText);

            popupSystem.Push(popup);
        }
        else
        {
            TwitterSDK.Logout();
            ActivityPopup.Show("Connecting to Twitter...", null);
            
            // Stored so that Update polls the dialog and its callbacks fire.
            twitterLoginDialog = TwitterSDK.Login(
                () =>
                {
                    popupSystem.Pop(null);

                    if (TwitterSDK.IsLoggedIn())
                    {
                        OnClickTweet(evnt);
                    }
                },
                () =>
                {
                    popupSystem.Pop(null);
                },
                error =>
                {
                    popupSystem.Pop(null);

                    Alert.ShowError("We couldn't log you in with Twitter. Please try again.", error, Alert.Type.Ok, null);
                }
            );
        }

        // Runs after any branch, including when login has only just started.
        tweetSpeechBubble.gameObject.SetActive(false);
    }

    void OnClickExitToMenu()
    {
        RaceResults.ExitToMenu();
    }

    void OnClickRestart()
    {
        RaceResults.RestartTrack();
    }
/// <summary>
/// Shown by the head-to-head Init after a loss outside jam mode.
/// </summary>
public GameObject rockets;
    void OnClickBuyRocket()
    {
        RecvAndroidMessage.BuyRocket(null, "rocket500");
    }

    /// <summary>
    /// Jam goes straight to the menu scene. Challenge with no opponents loads the menu and pushes
    /// MainMenu then PvPChallenges. Challenge with opponents pushes PVPCollect, whose continue
    /// pushes PVPTrackSelect. Any other mode, or no GameSystem, pops the current menu.
    /// </summary>
    void OnClickNext()
    {
        GameSystem gameSystem = MonoSingleton<GameSystem>.weakInstance;
        if (gameSystem && gameSystem.gameMode == GameSystem.GameMode.Jam)
        {
            RaceResults.ExitToMenu();
            return;
        }
        if ( gameSystem && gameSystem.gameMode == GameSystem.GameMode.Challenge )
        {
            if (gameSystem.opponents.Length == 0)
            {
                Debug.Log("Exit to menu");

                SceneLoader.Load(Scenes.menuScene, delegate
                {
                    MonoSingleton<MenuSystem>.instance.Push(new string[] { "MainMenu", "PvPChallenges"});
                });
            }
            else
            {
                PVPCollect pvpCollectScreen = MonoSingleton<MenuSystem>.instance.CreateMenu<PVPCollect>();
                pvpCollectScreen.continueAction = delegate
                {
                    MonoSingleton<MenuSystem>.instance.Push(new string[] { "PVPTrackSelect" });
                };
                MonoSingleton<MenuSystem>.instance.Push(pvpCollectScreen);
            }
        }
        else
        {
            MonoSingleton<MenuSystem>.instance.Pop(null);
        }
    }
}

/// <summary>
/// Static result flows shared by the result screen's buttons and input.
/// </summary>
public static class RaceResults
{
    public static void ExitToMenu()
    {
        Debug.Log("Exit to menu");

        // Read before loading, so the callback closure uses the mode of the race that just ended.
        GameSystem.GameMode gameMode = MonoSingleton<GameSystem>.instance.gameMode;

        SceneLoader.Load(Scenes.menuScene, delegate
        {
            var menuSystem = MonoSingleton<MenuSystem>.instance;
            if (gameMode != GameSystem.GameMode.Jam)
            {
                // In Career, once at least one track is complete, a GameMode entry is added to the
                // stashed history if none exists. For history [A,B,C,D] the index is 2, giving
                // [A,B,GameMode,C,D]. Only the StashedMenu is kept before StashPop restores the
                // stack.
                if (gameMode == GameSystem.GameMode.Career)
                {
                    Divisions divisions = Divisions.instance;
                    List<StashedMenu> history = MonoSingleton<MenuSystem>.instance.GetStashedMenus();
                    int completed, aced;
                    divisions.CountCompletedTracks(out completed, out aced);

                    if (completed > 0)
                    {
                        // Insert game mode options into the hsitory if it's not already there.
                        if (!history.Exists(stashedMenu => stashedMenu.menuName == "GameMode"))
                        {
                            GameMode gameModeMenu = MonoSingleton<MenuSystem>.instance.CreateMenu<GameMode>();
                            StashedMenu stashedGameMode = new StashedMenu(gameModeMenu);

                            // Insert below the two topmost menus of the stack.
                            int index = history.Count - 2;
                            history.Insert(index, stashedGameMode);

                            // Destroy as we no longer need it.
                            UnityEngine.Object.Destroy(gameModeMenu.gameObject);
                        }
                    }
                }

                menuSystem.StashPop();
                return;
            }

            Drasania.Net.EventManager eventManager = MonoSingleton<TurboNet>.instance.eventManager;

            // Do event intro if there is an event, it has not been seen, and the atlas is available.
            string currentEventId = null;
            Drasania.Net.Event ev = eventManager.cachedCurrentEvent.Get();
            if (ev != null && ev.exists) {
                currentEventId = ev.id;
            }
            // The intro counts as seen only when the stored id equals the current existing event's
            // id.
            bool eventIntroSeen = PlayerPrefs.GetString("lastSeenJamEventIntro", string.Empty) == currentEventId;
            bool isEventAtlasMissing = eventManager.GetCurrentAtlas() == null;

            if (isEventAtlasMissing || !JamEventIntro.IsMenuNeeded(ev) || eventIntroSeen)
            {
                menuSystem.StashPop();
            }
            else
            {
                // Create modified stashed menus. Replace the last history item in the
                // stack with an event intro when continuing.
                List<StashedMenu> stashedMenus = menuSystem.GetStashedMenus();
                int lastIndex = stashedMenus.Count - 1;
                StashedMenu stashedTrackMenu = stashedMenus[lastIndex];

                JamEventIntro introMenu = menuSystem.CreateMenu<JamEventIntro>();
                introMenu.addBackButton = false;
                // Continuing rebuilds the original track menu from its stash entry and pushes it.
                // The intro is removed in the push callback, so it leaves once the track menu is
                // in place.
                introMenu.onContinue = () =>
                {
                    // Create a menu from the stash and push it onto the menu.
                    Menu trackMenu = stashedTrackMenu.ToMenu();
                    menuSystem.Push(menu =>
                    {
                        menuSystem.Remove<JamEventIntro>();
                    }, trackMenu);
                };

                StashedMenu stashedIntroMenu = new StashedMenu(introMenu);
                stashedMenus[lastIndex] = stashedIntroMenu;

                // Destroy as we no longer need it.
                UnityEngine.Object.Destroy(introMenu.gameObject);

                // Use the modified stash.
                menuSystem.StashPop();
            }
        });
    }

    /// <summary>
    /// Career and ReplayAttack reload the whole level after a win against a non-ace, or when the
    /// player's bike class no longer matches the profile. Every other case collapses and pops the
    /// menus and restarts in place. A ReplayAttack win against yourself first turns the recorded
    /// run into the replay.
    /// </summary>
    public static void RestartTrack()
    {
        GameSystem gameSystem = MonoSingleton<GameSystem>.instance;
        MenuSystem menuSystem = MonoSingleton<MenuSystem>.instance;

        bool reloadOnRestart = false;
        if (gameSystem.gameMode == GameSystem.GameMode.Career || gameSystem.gameMode == GameSystem.GameMode.ReplayAttack)
        {
            if (gameSystem.didPlayerWin && !gameSystem.isRacingAce)
            {
                reloadOnRestart = true;
            }
            else
            {
                // Player bikeclass changed (upgrade)
                if (gameSystem.playerBike.bikeClass != PublicProfile.GetMe().bikeClass)
                {
                    reloadOnRestart = true;
                }
            }
        }

        if (reloadOnRestart)
        {
            // Race sounds are muted before the level reload starts.
            MonoSingleton<GameSoundManager>.instance.muteRaceSounds = true;

            GameSystem.StartLevel(
                gameSystem.gameMode,
                gameSystem.currentTrackDescriptor,
                gameSystem.settings,
                gameSystem.opponents);
        }
        else
        {
            if (!menuSystem.IsEmpty())
            {
                menuSystem.Collapse();
                menuSystem.Pop(null);
            }

            if (gameSystem.isPlayingAgainstMyself && gameSystem.didPlayerWin && gameSystem.gameMode == GameSystem.GameMode.ReplayAttack)
            {
                gameSystem.UseRecordedAsReplay();
            }
            gameSystem.RestartLevel();
        }
    }

    /// <summary>
    /// Moves to the next unlocked track in the same division with fresh settings. With none left,
    /// it loads the menu scene on the MainMenu, DivisionSelect, TrackSelect stack.
    /// </summary>
    public static void ContinueToNextTrack()
    {
        Debug.Log("Continue to next track");

        GameSystem gameSystem = MonoSingleton<GameSystem>.instance;
        TrackDescriptor currentTrack = gameSystem.currentTrackDescriptor;
        TrackDescriptor nextTrack = currentTrack.GetNextUnlockedTrackInDivision();
        if (nextTrack == null)
        {
            SceneLoader.Load(Scenes.menuScene, delegate
            {
                MonoSingleton<GameSoundManager>.instance.muteRaceSounds = true;
                MonoSingleton<MenuSystem>.instance.Push(new string[] { "MainMenu", "DivisionSelect", "TrackSelect" });
            });
        }
        else
        {
            MonoSingleton<GameSoundManager>.instance.muteRaceSounds = true;
            GameSystem.StartLevel(GameSystem.GameMode.Career, nextTrack, new GameSystemSettings());
        }
    }
}
