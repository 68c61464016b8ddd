using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using Drasania.Net;

/// <summary>
/// The player's race challenges for the PvP screens: keeps the list the server last sent, creates a challenge
/// against a followed user, starts the race of a challenge (against the opponent's run when the opponent has raced
/// the round) and sends the player's time and run when it ends, and collects the reward of a won round.
/// </summary>
public class ChallengeController : MonoSingleton<ChallengeController>
{
	private List<Challenge> challenges = new List<Challenge>();
	private long challengeListModificationDate;
	private Challenge playedChallenge;
	/// <summary>The race still on when the played challenge started (PVPTrackSelect shows over a finished race): its time is not the challenge's.</summary>
	private LogicSystem earlierRace;
	private RequestMakerListener refreshListener;
	private TurboNetLoginFlow login;
	private ReplayDownloader replayDownloader;

	protected override void Init()
	{
		base.Init();
		Object.DontDestroyOnLoad(gameObject);
	}

	/// <summary>True when a user is logged in; otherwise starts the login flow, which does <paramref name="then"/> once logged in.</summary>
	private bool LoggedIn(System.Action then, System.Action cancelled)
	{
		if (MonoSingleton<TurboNet>.instance.IsAuthenticated())
		{
			return true;
		}
		login = new TurboNetLoginFlow(gameObject, "pvp", then, cancelled, cancelled);
		login.Start();
		return false;
	}

	public void RefreshChallenges(RequestMakerListener listener)
	{
		refreshListener = listener;
		if (!LoggedIn(() => RefreshChallenges(listener), listener.Fail))
		{
			return;
		}
		MonoSingleton<TurboNet>.instance.challengeManager.GetChallenges((challenges, modificationDate) =>
		{
			this.challenges = challenges;
			this.challengeListModificationDate = modificationDate;
			listener.Succeed();
		}, (status, errorMessage) =>
		{
			Debug.LogWarning("Failed to get challenges: " + status + ": " + errorMessage);
			listener.Fail();
		});
	}

	public long GetChallengeListModificationDate()
	{
		return challengeListModificationDate;
	}

	public List<Challenge> GetChallengeList(Challenge.Status status)
	{
		return challenges.Where(challenge => challenge.status == status).ToList();
	}

	/// <summary>Lets the player pick a followed user, then invites that user.</summary>
	public void CreateChallenge()
	{
		if (!LoggedIn(CreateChallenge, null))
		{
			return;
		}
		PVPChooseOpponent chooseOpponent = MonoSingleton<MenuSystem>.instance.CreateMenu<PVPChooseOpponent>();
		chooseOpponent.onSelectedOpponent = (User opponent) =>
		{
			MonoSingleton<TurboNet>.instance.challengeManager.CreateChallenge(opponent.userId, TransitionBack, (status, errorMessage) =>
			{
				Alert.ShowError(Language.Get("Failed to create challenge"), status + ": " + errorMessage, Alert.Type.Ok);
			});
		};
		MonoSingleton<MenuSystem>.instance.Push(chooseOpponent);
	}

	/// <summary>Leaves the opponent choice for the challenges.</summary>
	public void TransitionBack()
	{
		MonoSingleton<MenuSystem>.instance.Pop();
		RefreshChallenges(refreshListener);
	}

	/// <summary>Races the challenge's current round, on the track both players race, against the opponent's run once the opponent raced it.</summary>
	public void PlayChallenge(Challenge challenge)
	{
		playedChallenge = challenge;
		earlierRace = MonoSingleton<LogicSystem>.weakInstance;
		TrackDescriptor track = TrackDescriptor.GetRandomFactoryInstalledTrackDescriptor((int)challenge.seed);
		if (!challenge.opponentRaced)
		{
			GameSystem.StartLevel(GameSystem.GameMode.Challenge, track);
			return;
		}
		TurboNet turboNet = MonoSingleton<TurboNet>.instance;
		replayDownloader = new ReplayDownloader(turboNet.game, turboNet.gameVersion, turboNet.platform, "0.6", turboNet.user);
		var opponent = new Profile { userId = challenge.opponent.userId, name = challenge.opponent.username };
		replayDownloader.DownloadAndPlayReplay(track, challenge.id, opponent, new GameSystemSettings(), GameSystem.GameMode.Challenge);
	}

	public void OpenCollect(Challenge challenge)
	{
		if (!LoggedIn(() => OpenCollect(challenge), null))
		{
			return;
		}
		MonoSingleton<TurboNet>.instance.challengeManager.CollectReward(challenge.id, challenge.rewardId, () =>
		{
			RefreshChallenges(refreshListener);
			MonoSingleton<MenuSystem>.instance.Push(MonoSingleton<MenuSystem>.instance.CreateMenu<PVPCollect>());
		}, (status, errorMessage) =>
		{
			Alert.ShowError(Language.Get("Failed to collect reward"), status + ": " + errorMessage, Alert.Type.Ok);
		});
	}

	/// <summary>Sends the player's time and run once the race of the played challenge is finished.</summary>
	void Update()
	{
		if (login != null)
		{
			login.Poll();
		}
		if (replayDownloader != null)
		{
			replayDownloader.Poll();
		}
		LogicSystem logicSystem = MonoSingleton<LogicSystem>.weakInstance;
		GameSystem gameSystem = MonoSingleton<GameSystem>.weakInstance;
		if (playedChallenge != null && logicSystem != null && logicSystem != earlierRace && logicSystem.levelFinished && logicSystem.playerTime.HasValue
			&& gameSystem != null && gameSystem.gameMode == GameSystem.GameMode.Challenge)
		{
			string challengeId = playedChallenge.id;
			playedChallenge = null;
			SendTime(challengeId, logicSystem.playerTime.Value, File.ReadAllBytes(gameSystem.recordedReplayPath));
		}
	}

	void SendTime(string challengeId, float time, byte[] run)
	{
		if (!LoggedIn(() => SendTime(challengeId, time, run), null))
		{
			return;
		}
		MonoSingleton<TurboNet>.instance.challengeManager.PlayChallenge(challengeId, time, run, () =>
		{
			Debug.Log("Challenge " + challengeId + " played");
		}, (status, errorMessage) =>
		{
			Alert.ShowError(Language.Get("Failed to send challenge result"), status + ": " + errorMessage, Alert.Type.Ok);
		});
	}
}
