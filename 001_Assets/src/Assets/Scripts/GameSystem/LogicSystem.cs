using System;
using UnityEngine;

/// <summary>
/// The race's rules, each physics step: the player's controls drive the bike in the physics; the clock runs from
/// the first throttle, the run is recorded while it runs; a crashed bike is put back where it crashed; crossing the
/// finish line ends the race with the player's time, won when no opponent's replay (nor a career race's ace or
/// standard opponent) finished faster, and the run's replay kept; what follows the finish comes once the bike has
/// rolled out. The race waits while a popup is up.
/// </summary>
public class LogicSystem : MonoSingleton<LogicSystem>
{
	const float rollOutSeconds = 1.5f;

	public bool isRaceClockRunning;

	public bool levelFinished;

	/// <summary>The race clock: seconds since the first throttle.</summary>
	public float raceTime;

	/// <summary>The player's finish time in seconds, once finished.</summary>
	public float? playerTime;

	/// <summary>The time to beat: the fastest opponent's (or the career's ace's or standard opponent's), once known.</summary>
	public float? winTime;

	/// <summary>The player's run since the clock started.</summary>
	public Replay recording = new Replay();

	private void FixedUpdate()
	{
		GameSystem game = MonoSingleton<GameSystem>.instance;
		if (!game.isLevelLoaded || game.isPaused || !MonoSingleton<PopupSystem>.instance.IsEmpty())
		{
			return;
		}
		try
		{
			Step(game, game.controls.state, game.playerBike);
		}
		catch (Exception e)
		{
			game.isLevelLoaded = false;
			GameSystem.BailOut(e);
		}
	}

	private void Step(GameSystem game, ControlState controls, PlayerBike bike)
	{
		if (controls.rocket && !levelFinished && !bike.bikeNode.rocketEnabled && game.currentTrackDescriptor.allowRockets
			&& Config.instance.enableRockets && MonoSingleton<Purchases>.instance.GetNumberOfAvailableRockets() > 0)
		{
			MonoSingleton<Purchases>.instance.UseRocket();
			MadSkillsPhysics.UseRocket(bike);
		}
		MadSkillsPhysics.UpdatePhysics(controls.lean, controls.throttle, controls.brake);
		if (!levelFinished && !isRaceClockRunning && controls.throttle)
		{
			isRaceClockRunning = true;
		}
		Vector2 rear = bike.physics.GetParticle(BikePhysics.rearHub);
		Vector2 front = bike.physics.GetParticle(BikePhysics.frontHub);
		if (isRaceClockRunning)
		{
			raceTime += Time.fixedDeltaTime;
			recording.frames.Add(new Vector4(rear.x, rear.y, front.x, front.y));
		}
		if (levelFinished)
		{
			return;
		}
		if (bike.hasCrashed)
		{
			Debug.Log("Crashed at " + rear.x + ": the bike is put back there");
			MadSkillsPhysics.ResetBike(bike, rear.x, 0f, false);
		}
		else if (front.x * game.track.scale.x >= game.track.finishLinePosition)
		{
			Finish(game, bike);
		}
	}

	private void Finish(GameSystem game, PlayerBike bike)
	{
		MadSkillsPhysics.CrossedFinishLine(bike);
		levelFinished = true;
		isRaceClockRunning = false;
		playerTime = raceTime;
		foreach (ReplayBike opponent in game.replayBikes)
		{
			winTime = Mathf.Min(winTime ?? float.MaxValue, opponent.replay.opponentFinishTime);
		}
		if (game.gameMode == GameSystem.GameMode.Career)
		{
			winTime = Mathf.Min(winTime ?? float.MaxValue, game.isRacingAce ? game.track.aceTime : game.track.standardAiTime);
		}
		game.didPlayerWin = winTime == null || playerTime <= winTime;
		Debug.Log("Finished " + game.currentTrackDescriptor.name + " in " + RaceTimeUtil.FormatTime(playerTime, "N/A") + (game.didPlayerWin ? ", won" : ", lost"));
		recording.opponentFinishTime = raceTime;
		recording.Save(game.recordedReplayPath);
		game.Invoke("LevelFinished", rollOutSeconds);
	}
}
