/*
 * Holds player settings in a singleton created on first use. The constructor reads each setting
 * from PlayerPrefs with its default, each setter updates the field and writes the key at once, and
 * Save flushes PlayerPrefs to disk. It also tracks controllers: CheckForJoysticks starts a
 * coroutine on a MonoBehaviour the caller supplies, which polls every three seconds, updates the
 * connected state and type on connect or disconnect, and persists the first connection ever seen.
 */
using UnityEngine;
using System.Collections;

public class Config
{
    public enum JoystickType
    {
        Unknown,
        MFi,
        PS3
    }

    public enum ChallengeType
    {
        LimitedRestartTime,
        LimitPlayTime,
        LimitedNumberOfRestarts
    }

	/// <summary>
	/// These are PlayerPrefs keys, so renaming one loses the values players have already saved.
	/// </summary>
	const             string invertControlsString = "invertControls";
    const             string useAccelerometerString = "useAccelerometer";
    const             string useAutoThrottleString = "useAutoThrottle";
    const             string enableSoundString = "enableSound";
    const             string enableMusicString = "enableMusic";
    const             string enableRocketsString = "enableRockets";
    const             string enableGumblerButtonString = "enableGumblerButton";
    const             string jamOpponentCountString = "jamOpponentCount";
    const             string wasJoystickConnectedString = "wasJoystickConnected";

    // Underlying variable names
	bool              m_invertControls;
	bool              m_useAccelerometer;
    bool              m_useAutoThrottle;
    bool              m_enableSound;
    bool              m_enableMusic;
    bool              m_enableRockets;
    bool              m_enableGumblerButton;
    int               m_jamOpponentCount;

	private static Config m_instance = null;
	private bool      m_wasJoystickConnected;
    private bool      m_isJoystickConnected;
    private bool      isJoystickChecking = false;
	/// <summary>
	/// challengeType lives in memory only; unlike the settings above, it is never written to
	/// PlayerPrefs.
	/// </summary>
	public  ChallengeType challengeType = ChallengeType.LimitPlayTime;
    
	private string joystickName;
    private JoystickType m_joystickType;
	private Config( )
	{
        // The -1 default marks a key that was never written, since the setter only stores 0 or 1.
        // Any stored value counts as configured.
        hasAutoThrottleVariableBeenConfigured = (PlayerPrefs.GetInt(useAutoThrottleString, -1) != -1);
        
        // Stored ints go through Convert.ToBoolean, so any nonzero value is true. Sound, music and
        // rockets default to on, the other flags to off.
        m_invertControls = System.Convert.ToBoolean(PlayerPrefs.GetInt(invertControlsString, 0));
        m_useAccelerometer = System.Convert.ToBoolean(PlayerPrefs.GetInt(useAccelerometerString, 0));
        m_useAutoThrottle = System.Convert.ToBoolean(PlayerPrefs.GetInt(useAutoThrottleString, 0));
        m_enableSound = System.Convert.ToBoolean(PlayerPrefs.GetInt(enableSoundString, 1));
        m_enableMusic = System.Convert.ToBoolean(PlayerPrefs.GetInt(enableMusicString, 1));
        m_enableRockets = System.Convert.ToBoolean(PlayerPrefs.GetInt(enableRocketsString, 1));
        m_enableGumblerButton = System.Convert.ToBoolean(PlayerPrefs.GetInt(enableGumblerButtonString, 0));
        m_jamOpponentCount = PlayerPrefs.GetInt(jamOpponentCountString, 0);
        m_wasJoystickConnected = System.Convert.ToBoolean(PlayerPrefs.GetInt(wasJoystickConnectedString, 0));
	}
	
	public bool invertControls
	{
		get { return m_invertControls; }
		set
		{
			m_invertControls = value;
            PlayerPrefs.SetInt(invertControlsString, System.Convert.ToInt32(value));
		}
	}
	
	public bool useAccelerometer
	{
		get { return m_useAccelerometer; }
		set
		{
			m_useAccelerometer = value;
            PlayerPrefs.SetInt(useAccelerometerString, System.Convert.ToInt32(value));
		}
	}
	
	public bool useAutoThrottle
	{
		get { return m_useAutoThrottle; }
		set
		{
			m_useAutoThrottle = value;
            // Any assignment, even of the current value, marks auto throttle as configured from
            // then on.
            hasAutoThrottleVariableBeenConfigured = true;
            PlayerPrefs.SetInt(useAutoThrottleString, System.Convert.ToInt32(value));
		}
	}
	
	public bool enableSound
	{
		get { return m_enableSound; }
		set
		{
			m_enableSound = value;
            PlayerPrefs.SetInt(enableSoundString, System.Convert.ToInt32(value));
		}
	}
    
	public bool enableMusic
    {
        get { return m_enableMusic; }
        set
        {
            m_enableMusic = value;
            PlayerPrefs.SetInt(enableMusicString, System.Convert.ToInt32(value));
        }
    }
    
	public bool enableRockets
    {
        get { return m_enableRockets; }
        set
        {
            m_enableRockets = value;
            PlayerPrefs.SetInt(enableRocketsString, System.Convert.ToInt32(value));
        }
    }

    public bool enableGumblerButton
    {
        get { return m_enableGumblerButton; }
        set
        {
            m_enableGumblerButton = value;
            PlayerPrefs.SetInt(enableGumblerButtonString, System.Convert.ToInt32(value));
        }
    }

	public int jamOpponentCount
	{
		get { return m_jamOpponentCount; }
		set
		{
			m_jamOpponentCount = value;
			PlayerPrefs.SetInt(jamOpponentCountString, value);
		}
	}

    public static Config instance
    {
        get
        {
            // Built on first access, which is when the constructor reads PlayerPrefs.
            if (m_instance == null)
            {
                m_instance = new Config();
            }

            return m_instance;
        }
    }

    public bool hasAutoThrottleVariableBeenConfigured
    {
        get;
        private set;
    }
    
    public void Save()
    {
        PlayerPrefs.Save();
    }

    public bool wasJoystickConnected
    {
        get
        {
            return m_wasJoystickConnected;
        }
        // Only ForceCheckForJoystickOnce sets this, and only to true, so a controller once seen
        // stays recorded across sessions.
        private set
        {
            m_wasJoystickConnected = value;
            PlayerPrefs.SetInt(wasJoystickConnectedString, System.Convert.ToInt32(m_wasJoystickConnected));
        }
    }

    public bool isJoystickConnected
    {
        get
        {
            return m_isJoystickConnected;
        }
    }

    void ForceCheckForJoystickOnce()
    {
        string[] controlNames = Input.GetJoystickNames();
        // Acts only on a change of state: a new connection when none was recorded, or a disconnect
        // when the list is empty. Any other call changes nothing.
        if (!m_isJoystickConnected && controlNames.Length > 0)
        {
            // Only the first reported name is used, lowercased for the substring test in
            // CheckJoystickType.
            joystickName = controlNames[0].ToLower();
            m_isJoystickConnected = true;
            if (!wasJoystickConnected)
            {
                wasJoystickConnected = true;
                // Save is needed because the setter writes PlayerPrefs but does not flush it.
                Save();
            }

            CheckJoystickType();

            Debug.Log("Controller " + joystickName + " Connected");
            // Controls are configured with the type just detected, so CheckJoystickType must run
            // first.
            Drasania.Input.ConfigureControls(m_joystickType);
        }
        else if (m_isJoystickConnected && controlNames.Length == 0)
        {
            joystickName = null;
            m_joystickType = JoystickType.Unknown;
            m_isJoystickConnected = false;
            Debug.Log("Controller Disconnected");
        }
    }

    void CheckJoystickType()
    {
        m_joystickType = JoystickType.Unknown;
        // Example: PLAYSTATION(R)3 Controller lowercases to a name containing all three
        // substrings, giving PS3. Any other name stays Unknown, and MFi is never assigned here.
        if (joystickName.Contains("playstation") && joystickName.Contains("3") && joystickName.Contains("controller")) // Playstation 3
        {
            m_joystickType = JoystickType.PS3;
            return;
        }

        // Controller not found
    }

    public void CheckForJoysticks(MonoBehaviour coroutineStarter)
    {
        // Does nothing once the polling coroutine has run a check. The coroutine is tied to
        // coroutineStarter and stops if that object is destroyed.
        if (!isJoystickChecking)
        {
            coroutineStarter.StartCoroutine(CheckForJoysticks_internal());
        }
    }

    IEnumerator CheckForJoysticks_internal()
    {
        var wait = new WaitForSeconds(3.0f);
        while (true)
        {
            // A missing GameSystem or LogicSystem counts as out of game, so polling pauses only
            // while a race clock runs and the game is not paused.
            var gameSystem = MonoSingleton<GameSystem>.weakInstance;
            var logicSystem = MonoSingleton<LogicSystem>.weakInstance;
            var isInGame = gameSystem != null && logicSystem != null;
            var isGamePaused = isInGame && gameSystem.isPaused;
            var isRaceClockRunning = isInGame && logicSystem.isRaceClockRunning;

            if (!isInGame || isGamePaused || !isRaceClockRunning)
            {
                isJoystickChecking = true;
                ForceCheckForJoystickOnce();
            }

            // A single WaitForSeconds object is reused for every three-second pause.
            yield return wait;
        }
    }

    public JoystickType joystickType
    {
        get
        {
            return m_joystickType;
        }
    }
};
