using System;
using System.Collections.Generic;
using System.IO;
using Drasania.Net;
using UnityEngine;
using Object = UnityEngine.Object;

/// <summary>
/// The race scene's game: which race runs (mode, track, settings, opponents) and how it went. StartLevel keeps
/// the menus aside and loads the race scene; the race sets the bikes and the outcome.
/// </summary>
public class GameSystem : MonoSingleton<GameSystem>
{
	/// <summary>The race's mode; a leaderboard row's race (LeaderboardPanel.WatchOrPlay) names the time attack and the jam otherwise.</summary>
	public enum GameMode
	{
		Career,
		ReplayAttack,
		Jam,
		Gumbler,
		Challenge,
		/// <summary>
		/// These are aliases with the same values, so comparisons cannot tell them apart from
		/// ReplayAttack and Jam.
		/// </summary>
		CAREER_RACE = ReplayAttack,
		CAREER_TIME_ATTACK = ReplayAttack,
		JAM_TIME_ATTACK = Jam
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
			// The HUD is made on first use and kept; a destroyed one is made again.
			if (m_hud == null)
			{
				GameObject hudObject = Object.Instantiate(GameResources.LoadPrefab("HUD")) as GameObject;
				hudObject.name = "HUD";
				transform.AddChild(hudObject.transform);
				m_hud = hudObject.GetComponent<HUD>();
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

	/// <summary>
	/// Stashes the menus (those of the menu scene: a race started from the race scene keeps them) and loads the race
	/// scene, where the race starts on the track against the opponents.
	/// </summary>
	public static void StartLevel(GameMode mode, TrackDescriptor track, GameSystemSettings settings = null, params OpponentDetails[] opponents)
	{
		// Only a start from outside the race scene stashes the menus; BailOut's StashPop restores
		// them.
		if (MonoSingleton<MenuSystem>.hasInstance && Application.loadedLevelName != Scenes.raceScene)
		{
			MonoSingleton<MenuSystem>.instance.Stash();
		}
		SceneLoader.Load(Scenes.raceScene, delegate
		{
			GameSystem gameSystem = MonoSingleton<GameSystem>.instance;
			gameSystem.gameMode = mode;
			gameSystem.currentTrackDescriptor = track;
			// A null settings argument gets the defaults.
			gameSystem.settings = settings ?? new GameSystemSettings();
			gameSystem.opponents = opponents;
			try
			{
				gameSystem.LoadLevel();
				gameSystem.RestartLevel();
			}
			catch (Exception e)
			{
				// On failure isLevelLoaded stays false, so Update never pauses or moves on from
				// the broken race.
				BailOut(e);
				return;
			}
			gameSystem.isLevelLoaded = true;
		});
	}

	/// <summary>
	/// Sets the race up: the track from its data in the physics, with its walls, decor and signs; the player's bike
	/// of the profile's class and skin, whose run is recorded for the track's board; then the HUD, after the auto
	/// throttle choice of a first race or the intro of a race against several opponents. A career track already
	/// completed is raced against its ace, one not yet completed against its standard opponent.
	/// </summary>
	private void LoadLevel()
	{
		TrackDescriptor descriptor = currentTrackDescriptor;
		// Only career races go against the ace, and only once the track is completed.
		isRacingAce = gameMode == GameMode.Career && descriptor.completed;
		// Invalid characters are stripped from the board id so it can serve as a file name.
		recordedReplayPath = Paths.Combine(Paths.DocumentsPath, "Replays", Paths.RemoveInvalidCharacters(descriptor.boardId.id) + ".replay");
		track = new GameObject("Track").AddComponent<Track>();
		// Jam tracks load from their own file, all others from the descriptor's data path.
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

		// The HUD stays hidden behind the intro popups; the auto throttle branch leaves it hidden
		// here.
		ShowHUD(false);
		if (!Config.instance.hasAutoThrottleVariableBeenConfigured)
		{
			AutoThrottleIntroPopup.Show();
		}
		else if (opponents.Length > 1)
		{
			// With several opponents, the HUD appears only once their intro is confirmed.
			MultiOpponentIntroPopup.Show().onClickOK = () => ShowHUD(true);
		}
		else
		{
			ShowHUD(true);
		}
	}

	/// <summary>
	/// What follows the finish: a won career race makes the track completed (aced when against the ace) with the
	/// screens of what that unlocks, the run's time and replay go to the track's boards, the achievements count the
	/// race, a Gumbler race reports its score, and the result screen shows on top, ranked against several opponents.
	/// </summary>
	public void LevelFinished()
	{
		LogicSystem logic = MonoSingleton<LogicSystem>.instance;
		MenuSystem menus = MonoSingleton<MenuSystem>.instance;
		TrackDescriptor descriptor = currentTrackDescriptor;
		var screens = new List<Menu>();
		TrackDescriptor.Status status = isRacingAce ? TrackDescriptor.Status.Aced : TrackDescriptor.Status.Completed;
		bool aced = false;
		// Status only rises, so winning an aced track again never lowers it to completed.
		if (gameMode == GameMode.Career && didPlayerWin && descriptor.status < status)
		{
			descriptor.status = status;
			descriptor.division.SaveProgress(descriptor);
			aced = isRacingAce;
			if (aced)
			{
				AcedCongrats congrats = menus.CreateMenu<AcedCongrats>();
				congrats.trackName = descriptor.name;
				screens.Add(congrats);
			}
			Divisions.instance.CheckDivisionUnlocked(division => screens.Add(menus.CreateMenu<UnlockedDivision>()), false, false, false, false);
		}
		AchievementSystem achievements = MonoSingleton<AchievementSystem>.instance;
		var lockedBikes = new List<int>();
		// Bikes are numbered from 1 with no gaps; the first missing achievement ends the list.
		for (int n = 1; achievements.GetAchievement("bike" + n) != null; n++)
		{
			if (!achievements.GetAchievement("bike" + n).unlocked)
			{
				lockedBikes.Add(n);
			}
		}
		// Locked bikes are listed before the race is counted, so those it unlocks get their
		// screens.
		GameAchievements.RaceFinished(this);
		foreach (int n in lockedBikes.FindAll(n => achievements.GetAchievement("bike" + n).unlocked))
		{
			UnlockedBike unlocked = menus.CreateMenu<UnlockedBike>();
			unlocked.Initialize(n);
			screens.Add(unlocked);
		}
		// playerTime must be set here; a race without a finish time throws.
		AddScore(logic.playerTime.Value);
		if (gameMode == GameMode.Gumbler)
		{
			MonoSingleton<GumblerHelper>.instance.hasPlayedAGumblerRace = true;
			GumblerHelper.ReportResult(RaceTimeUtil.TimeToScore(logic.playerTime.Value));
		}
		screens.Add(CreateResult(menus, logic));
		menus.Push(screens.ToArray());
		GoldenFrameUnlock.CheckAchievement(aced);
	}

	/// <summary>Hands the run's time to the leaderboards with its replay; a jam level's to its boards in the player's division,
	/// nation and region (the server makes the round's boards from its levels').</summary>
	private void AddScore(float time)
	{
		LeaderboardManager leaderboards = MonoSingleton<TurboNet>.instance.leaderboardManager;
		if (leaderboards == null)
		{
			// Without a leaderboard manager the run is neither uploaded nor its replay path
			// changed.
			return;
		}
		PublicProfile me = PublicProfile.GetMe();
		var boardIds = new List<string> { currentTrackDescriptor.boardId.id };
		var boardNames = new List<string> { currentTrackDescriptor.name };
		if (currentTrackDescriptor.jamLevel != null)
		{
			JamDivision division = MonoSingleton<TurboNet>.instance.jamManager.jamDivision;
			boardIds = currentTrackDescriptor.boardId.GetBoardIdList(me, division);
			boardNames = currentTrackDescriptor.boardId.GetBoardNameList(currentTrackDescriptor.name, me.nation, me.region, "Division " + division.division);
		}
		var playedUserIds = new List<string>(Array.ConvertAll(opponents, opponent => opponent.profile.userId));
		LeaderboardManager.ScoreTask task = leaderboards.AddScore(boardIds, boardNames, recordedReplayPath, RaceTimeUtil.TimeToScore(time).Value, null, playedUserIds);
		if (task != null)
		{
			// The replay now lives where the score keeps it, so later uses read the kept file.
			recordedReplayPath = task.score.blobFilePath;
		}
	}

	/// <summary>The result screen: head to head against the opponent, the ace or the career's standard opponent, or the ranking of several opponents.</summary>
	private RaceResultVS CreateResult(MenuSystem menus, LogicSystem logic)
	{
		RaceResultVS result = menus.CreateMenu<RaceResultVS>();
		PublicProfile me = PublicProfile.GetMe();
		if (opponents.Length > 1)
		{
			var scores = new List<RaceResultVS.Score> { new RaceResultVS.Score { time = logic.playerTime, name = me.name, profile = me } };
			// replayBikes matches opponents index by index, as RestartLevel builds them.
			for (int i = 0; i < opponents.Length; i++)
			{
				scores.Add(new RaceResultVS.Score { time = replayBikes[i].replay.opponentFinishTime, name = opponents[i].name, profile = opponents[i].profile });
			}
			// The player's entry is kept before sorting so its rank is found after it.
			RaceResultVS.Score mine = scores[0];
			// Fastest first; any null time throws.
			scores.Sort((a, b) => a.time.Value.CompareTo(b.time.Value));
			result.Init(scores.ToArray(), scores.IndexOf(mine));
		}
		else
		{
			float? theirTime = opponent != null ? replayBikes[0].replay.opponentFinishTime : logic.winTime;
			// With no opponent, the name is the ace's or rival's in a career race, otherwise null.
			string theirName = opponent != null ? opponent.name : isRacingAce ? Language.Get("Ace") : gameMode == GameMode.Career ? Language.Get("Rival") : null;
			result.Init(me.name, RaceTimeUtil.FormatTime(logic.playerTime, "N/A"), theirName, RaceTimeUtil.FormatTime(theirTime, "N/A"), isPlayingAgainstMyself, didPlayerWin);
		}
		return result;
	}

	/// <summary>
	/// In a race, Back or the gamepad's Pause button pauses it until its question is answered; once the player has
	/// left the result and the screens after it: a career race goes on to the next track, the others back to the menus.
	/// </summary>
	private void Update()
	{
		PopupSystem popups = MonoSingleton<PopupSystem>.instance;
		// A pause lasts only while a popup is open.
		isPaused = isPaused && !popups.IsEmpty();
		if (isLevelLoaded && popups.IsEmpty() && !MonoSingleton<LogicSystem>.instance.levelFinished && (Input.GetKeyUp(KeyCode.Escape) || Drasania.Input.GetButtonUp("Pause")))
		{
			Pause();
		}
		MenuSystem menus = MonoSingleton<MenuSystem>.weakInstance;
		// Waits for any scheduled LevelFinished call and for the result screens to be closed.
		if (isLevelLoaded && MonoSingleton<LogicSystem>.instance.levelFinished && !IsInvoking("LevelFinished") && menus != null && menus.IsEmpty()
			&& !menus.IsTransitioning())
		{
			// Cleared first so the race moves on only once.
			isLevelLoaded = false;
			if (gameMode == GameMode.Career)
			{
				RaceResults.ContinueToNextTrack();
			}
			else
			{
				RaceResults.ExitToMenu();
			}
		}
	}

	/// <summary>The race stands: a Gumbler race asks whether to forfeit, the others whether to resume, restart or leave to the menus.</summary>
	private void Pause()
	{
		isPaused = true;
		if (gameMode == GameMode.Gumbler)
		{
			MonoSingleton<GumblerHelper>.instance.WantsToPause();
			return;
		}
		Alert.Show(null, Language.Get("Paused"), delegate(MessagePopup popup, string action)
		{
			if (action == "restart")
			{
				RaceResults.RestartTrack();
			}
			else if (action == "leave")
			{
				RaceResults.ExitToMenu();
			}
		}, false, "resume", new Alert.Button(Language.Get("Resume"), "resume"), new Alert.Button(Language.Get("Restart"), "restart"), new Alert.Button(Language.Get("Menu"), "leave"));
	}

	/// <summary>An error stops the race: back in the menus, the Bailout screen shows and reports it.</summary>
	public static void BailOut(Exception e)
	{
		Debug.LogException(e);
		GumblerHelper.AutoLoss(e.Message);
		Bailout.exception = e;
		SceneLoader.Load(Scenes.menuScene, delegate
		{
			MonoSingleton<MenuSystem>.instance.StashPop();
			MonoSingleton<MenuSystem>.instance.Push("Bailout");
		});
	}

	/// <summary>
	/// Starts the race again from the start line: the bike is put there, a replay bike for each opponent, the clock,
	/// the recording and the outcome are cleared.
	/// </summary>
	public void RestartLevel()
	{
		MadSkillsPhysics.ResetBike(playerBike, 0f, 0f, true);
		foreach (ReplayBike bike in replayBikes)
		{
			// Old replay bikes go before new ones are made, one per opponent in the same order.
			Object.Destroy(bike.gameObject);
		}
		replayBikes = Array.ConvertAll(opponents, opponent => ReplayBike.Create(opponent, track));
		LogicSystem logicSystem = MonoSingleton<LogicSystem>.instance;
		logicSystem.levelFinished = false;
		logicSystem.isRaceClockRunning = false;
		logicSystem.raceTime = 0f;
		logicSystem.recording = new Replay();
		// A null player time marks that the player has not finished.
		logicSystem.playerTime = null;
		logicSystem.winTime = null;
		didPlayerWin = false;
		isPaused = false;
	}

	/// <summary>The player's last run becomes the opponent of the next one.</summary>
	public void UseRecordedAsReplay()
	{
		// Takes effect at the next RestartLevel, which rebuilds the replay bikes.
		opponents = new OpponentDetails[] { new OpponentDetails(PublicProfile.GetMe(), recordedReplayPath) };
	}
}
