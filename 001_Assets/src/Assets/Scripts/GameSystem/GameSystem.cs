using System;
using System.IO;
using UnityEngine;
using Object = UnityEngine.Object;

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

	/// <summary>True once the race scene of StartLevel is loaded and its race set.</summary>
	public bool isLevelLoaded;

	public GameControls controls = new GameControls();

	public bool isRacingAce;

	public bool didPlayerWin;

	public PlayerBike playerBike;

	public ReplayBike[] replayBikes = new ReplayBike[0];

	/// <summary>The track of the race, read from the track's data when the race scene loads.</summary>
	public Track track;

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
			try
			{
				gameSystem.LoadLevel();
			}
			catch (Exception e)
			{
				BailOut(e);
				return;
			}
			gameSystem.RestartLevel();
			gameSystem.isLevelLoaded = true;
		});
	}

	/// <summary>
	/// Sets the race up: the track from its data in the physics, with its walls, decor and signs; the player's bike
	/// of the profile's class and skin; a replay bike for each opponent; then the HUD, after the auto throttle choice
	/// of a first race or the intro of a race against several opponents.
	/// </summary>
	private void LoadLevel()
	{
		TrackDescriptor descriptor = currentTrackDescriptor;
		track = new GameObject("Track").AddComponent<Track>();
		using (Stream data = File.OpenRead(descriptor.isJamTrack ? descriptor.filename : descriptor.dataPath))
		{
			track.Load(data);
		}
		MadSkillsPhysics.AddTrack(track);
		TrackBlock.BuildBlocks(track, descriptor.trackNumber);
		var decor = new TrackDoodadLayer.TrackDoodadLayerDescriptor();
		decor.name = descriptor.environment;
		decor.atlas = GameResources.LoadAtlas("Atlases/" + descriptor.environment);
		decor.doodadDescriptors = new TrackDoodadLayer.TrackDoodadDescriptor[] { new TrackDoodadLayer.TrackDoodadDescriptor(decor.atlas.GetSprite("tree"), 0f, 10f, Vector2.zero) };
		var doodads = new GameObject("Doodads").AddComponent<TrackDoodadLayer>();
		track.transform.AddChild(doodads.transform);
		doodads.SetupTrackDoodadLayer(decor, track, descriptor.trackNumber, false, GameRenderQueue.Highest, "Unlit/Transparent");
		track.transform.AddChild((Object.Instantiate(GameResources.LoadPrefab("Annotations")) as GameObject).transform);

		PublicProfile me = PublicProfile.GetMe();
		playerBike = new GameObject("PlayerBike").AddComponent<PlayerBike>();
		track.transform.AddChild(playerBike.transform);
		playerBike.bikeClass = me.bikeClass;
		new ReplayBikeNode(playerBike.transform, me.bikeSkin, true);
		MadSkillsPhysics.AddBike(playerBike);
		replayBikes = Array.ConvertAll(opponents, opponent => ReplayBike.Create(opponent, track));

		ShowHUD(false);
		if (!Config.instance.hasAutoThrottleVariableBeenConfigured)
		{
			AutoThrottleIntroPopup.Show();
		}
		else if (opponents.Length > 1)
		{
			MultiOpponentIntroPopup.Show().onClickOK = () => ShowHUD(true);
		}
		else
		{
			ShowHUD(true);
		}
	}

	/// <summary>An error stops the race: back in the menus, the Bailout screen shows and reports it.</summary>
	public static void BailOut(Exception e)
	{
		Debug.LogException(e);
		Bailout.exception = e;
		SceneLoader.Load(Scenes.menuScene, delegate
		{
			MonoSingleton<MenuSystem>.instance.StashPop();
			MonoSingleton<MenuSystem>.instance.Push("Bailout");
		});
	}

	/// <summary>Starts the race again from the start line: the bike is put there, the clock and the outcome are cleared.</summary>
	public void RestartLevel()
	{
		MadSkillsPhysics.ResetBike(playerBike, 0f, 0f, true);
		LogicSystem logicSystem = MonoSingleton<LogicSystem>.instance;
		logicSystem.levelFinished = false;
		logicSystem.isRaceClockRunning = false;
		logicSystem.raceTime = 0f;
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
