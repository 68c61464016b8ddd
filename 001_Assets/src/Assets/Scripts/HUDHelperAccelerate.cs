/*
 * Shows an animated prompt to press throttle or brake when the player sits idle in a race. One of
 * two widget sets, normal or flipped, is shown depending on the invert-controls setting. A
 * countdown runs while the player is idle, and when it reaches zero the Animator's "activate" flag
 * turns on. Any input, crash, finish or active rocket turns it off and resets the countdown. The
 * delay is per track: shorter on the first three tracks for non-ace players, and capped at one
 * second while paused.
 */
using UnityEngine;

public class HUDHelperAccelerate : MonoBehaviour {
    public UILabel helpText;
    public UISprite pointingFinger;
    public UISprite indicator;

    public UILabel helpTextFlip;
    public UISprite pointingFingerFlip;
    public UISprite indicatorFlip;

    private float fadeInAfterTimeDefault = 5f;
    private float fadeInAfterTimeFirstThreeLevels = 0.5f;
    private float fadeInAfterTimeForced = 1f;
    bool isSetup = false;
    float fadeInAfterTime;
    float timer;
    
    Animator animator;
    bool helperIsActive;

    /// <summary>
    /// Exactly one of the two widget sets is active at a time.
    /// </summary>
    void FixTransform() {
        bool flip = Config.instance.invertControls;

        pointingFinger.gameObject.SetActive(!flip);
        indicator.gameObject.SetActive(!flip);
        helpText.gameObject.SetActive(!flip);

        pointingFingerFlip.gameObject.SetActive(flip);
        indicatorFlip.gameObject.SetActive(flip);
        helpTextFlip.gameObject.SetActive(flip);
    }

    void Start() {
        FixTransform();
        animator = GetComponent<Animator>();
    }

    /// <summary>
    /// Retries each frame until a track descriptor exists, then fixes the delay once: 0.5 s on
    /// track1 to track3 unless racing ace, otherwise 5 s.
    /// </summary>
    void Setup() {
        if(isSetup) return;

        var gs = GameSystem.instance;

        if(gs.currentTrackDescriptor == null) return;

        string track = gs.currentTrackDescriptor.filename;
        if (track == "track1" || track == "track2" || track == "track3")
        {
            if (!gs.isRacingAce)
            {
                fadeInAfterTime = fadeInAfterTimeFirstThreeLevels;
            }
            else
            {
                fadeInAfterTime = fadeInAfterTimeDefault;
            }
        }
        else
        {
            fadeInAfterTime = fadeInAfterTimeDefault;
        }
        timer = fadeInAfterTime;
        isSetup = true;
    }

    void Update() {
        if(MonoSingleton<GameSystem>.instance.isPaused) {
            // Re-applied every paused frame so a controls change made in a pause menu shows
            // immediately.
            FixTransform();
        }

        var gs = GameSystem.instance;
        if(!gs.isLevelLoaded) return;

        Setup();

        var inputState = gs.controls.state;
        var playerBike = gs.playerBike;

        bool showHint = !
            ((inputState.throttle || inputState.brake) ||
            playerBike && playerBike.hasCrashed ||
            MonoSingleton<LogicSystem>.instance.levelFinished ||
            playerBike.bikeNode.rocketEnabled);

        float currentFadeInAfterTime = fadeInAfterTime;
        if (gs.isPaused) {
            currentFadeInAfterTime = fadeInAfterTimeForced;
        }
        else {
            currentFadeInAfterTime = fadeInAfterTime;
        }

        // Pausing lowers the remaining time to at most 1 s, so the prompt appears soon while
        // paused.
        timer = Mathf.Min(timer, currentFadeInAfterTime);

        // The countdown runs only while the hint is wanted and not yet shown. Example: with a 5 s
        // delay and no input, timer 5 reaches 0 after 5 s and the helper activates; pressing
        // throttle deactivates it and resets the timer to 5.
        if (showHint && timer <= 0 && !helperIsActive) {
            helperIsActive = true;
            timer = fadeInAfterTime;
        } else if(!helperIsActive) {
            if(showHint) {
                timer -= Time.deltaTime;
            } else {
                timer = currentFadeInAfterTime;
            }
        }

        if (!showHint) {
            helperIsActive = false;
        }

        animator.SetBool("activate", helperIsActive);
    }
}
