/*
 * Tracks one timed PvP race. Items carrying XP or time-boost effects are stored, and the time
 * limit is recomputed from a 180-second base plus every stored time boost. The race clock advances
 * only through Update calls.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Linq;

public class PvPChallenge : ItemConsumer {
	private const float StartDuration = 180f;
	
	public bool isRaceClockRunning { get; set; }
	
	public float timeUsed { get; private set; }
	public float timeAvailable { get; private set; }
	public float timeRemaining { get { return timeAvailable - timeUsed; }}
	
	private List<Effect> appliedEffects = new List<Effect>();
	
	public float experienceBoost {
		get {
			// Sums the factors of all XP boosts with a floor of 1, so two boosts of 1.5 give 3,
			// and no boosts (sum 0) give 1.
			float boost = Mathf.Max(appliedEffects.Where(b => b is XPBoost).Cast<XPBoost>().Sum(b => b.factor), 1);
			return 1f * boost;
		}
	}
	
	public PvPChallenge() {
		UpdateTimeAvailable();
	}
	
	private void UpdateTimeAvailable() {
		timeAvailable = StartDuration + appliedEffects.Where(b => b is PvPTimeBoost).Cast<PvPTimeBoost>().Sum(b => b.time);
	}
	
	public override bool CanConsumeItem(Item item) {
		if (item is EffectItem == false) {
			return false;
		}
		EffectItem effectItem = item as EffectItem;
		return effectItem.effect is XPBoost || effectItem.effect is PvPTimeBoost;
	}
	
	public bool ApplyItem(Item item) {
		if (item is EffectItem == false) {
			return false;
		}
		EffectItem effectItem = item as EffectItem;
		// This repeats the CanConsumeItem check. Accepted effects stack, so applying the same
		// boost twice counts it twice in both the XP factor and the time limit.
		if (effectItem.effect is XPBoost || effectItem.effect is PvPTimeBoost) {
			appliedEffects.Add(effectItem.effect);
			UpdateTimeAvailable();
			return true;
		}
		return false;
	}

	public void Update(float dt) {
		timeUsed += dt;
	}
}
