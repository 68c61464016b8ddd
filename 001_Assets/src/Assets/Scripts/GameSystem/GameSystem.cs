using UnityEngine;

/// <summary>
/// The race scene's game: which race runs (mode, track, settings, opponents) and how it went. StartLevel keeps
/// the menus aside and loads the race scene; the race sets the bikes and the outcome.
/// </summary>
public class GameSystem : MonoSingleton<GameSystem>
{
	public enum GameMode
	{
		Career,
		ReplayAttack,
		Jam,
		Gumbler,
		Challenge,
		CAREER_RACE,
		CAREER_TIME_ATTACK,
		JAM_TIME_ATTACK
	}

	public GameMode gameMode;

	public TrackDescriptor currentTrackDescriptor;

	public GameSystemSettings settings;

	public OpponentDetails[] opponents = new OpponentDetails[0];

	public bool isPaused;

	public bool isRacingAce;

	public bool didPlayerWin;

	public PlayerBike playerBike;

	public ReplayBike[] replayBikes = new ReplayBike[0];

	/// <summary>The replay file of the player's last run, kept by the race.</summary>
	public string recordedReplayPath;

	/// <summary>The race's sound volume, 0 (muted) or 1; the race's sound players read it.</summary>
	public byte volume = 1;

	private HUD m_hud;

	/// <summary>The race's controls on screen, made from the "HUD" prefab under the game system.</summary>
	public HUD hud
	{
		get
		{
			if (m_hud == null)
			{
				GameObject o = Object.Instantiate(GameResources.LoadPrefab("HUD")) as GameObject;
				o.name = "HUD";
				transform.AddChild(o.transform);
				m_hud = o.GetComponent<HUD>();
			}
			return m_hud;
		}
	}

	public void ShowHUD(bool show)
	{
		hud.gameObject.SetActive(show);
	}

	public OpponentDetails opponent
	{
		get { return opponents.Length > 0 ? opponents[0] : null; }
	}

	public bool isPlayingAgainstMyself
	{
		get { return settings.isPlayingAgainstMyself; }
	}

	/// <summary>Stashes the menus and loads the race scene, where the race starts on the track against the opponents.</summary>
	public static void StartLevel(GameMode mode, TrackDescriptor track, GameSystemSettings settings = null, params OpponentDetails[] opponents)
	{
		if (MonoSingleton<MenuSystem>.hasInstance)
		{
			MonoSingleton<MenuSystem>.instance.Stash();
		}
		SceneLoader.Load(Scenes.raceScene, delegate
		{
			GameSystem gameSystem = MonoSingleton<GameSystem>.instance;
			gameSystem.gameMode = mode;
			gameSystem.currentTrackDescriptor = track;
			gameSystem.settings = settings ?? new GameSystemSettings();
			gameSystem.opponents = opponents;
			gameSystem.RestartLevel();
		});
	}

	/// <summary>Starts the race again from the start line: the clock and the outcome are cleared.</summary>
	public void RestartLevel()
	{
		LogicSystem logicSystem = MonoSingleton<LogicSystem>.instance;
		logicSystem.levelFinished = false;
		logicSystem.isRaceClockRunning = false;
		logicSystem.playerTime = null;
		logicSystem.winTime = null;
		didPlayerWin = false;
		isPaused = false;
	}

	/// <summary>The player's last run becomes the opponent of the next one.</summary>
	public void UseRecordedAsReplay()
	{
		opponents = new OpponentDetails[] { new OpponentDetails(PublicProfile.GetMe(), recordedReplayPath) };
	}
}
