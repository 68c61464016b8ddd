/*
 * Holds the list of PvP challenges and one active challenge. Each frame it advances the active
 * challenge by the frame time, but only while that challenge's race clock runs.
 */
using UnityEngine;
using System.Collections.Generic;

public class PvPManager : MonoSingleton<PvPManager> {
	public List<PvPChallenge> challenges { get; private set; }
	public PvPChallenge activeChallenge { get; private set; }
	
	protected override void Init () {
		base.Init ();
		challenges = new List<PvPChallenge>();
	}
	
	public bool SelectChallenge(PvPChallenge challenge) {
		// Only challenges already in the list can become active; otherwise the current active
		// challenge is kept.
		if (challenges.Contains(challenge)) {
			activeChallenge = challenge;
			return true;
		}
		return false;
	}
	
	void Update () {
		if (activeChallenge != null && activeChallenge.isRaceClockRunning) {
			activeChallenge.Update(Time.deltaTime);
		}
	}
}
