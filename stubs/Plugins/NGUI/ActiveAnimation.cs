// Stand-in for NGUI's ActiveAnimation (+ the AnimationOrTween enums): plays an Animation clip and reports
// when it has finished. No frames are animated: in its first Update after Play the animation is at its end,
// so it runs onFinished and applies the disable condition then (callers add onFinished right after Play).
using System.Collections.Generic;
using AnimationOrTween;
using UnityEngine;

namespace AnimationOrTween
{
	public enum Direction { Reverse = -1, Toggle = 0, Forward = 1 }
	public enum EnableCondition { DoNothing = 0, EnableThenPlay, IgnoreDisabledState }
	public enum DisableCondition { DisableAfterReverse = -1, DoNotDisable = 0, DisableAfterForward = 1 }
}

public class ActiveAnimation : MonoBehaviour
{
	public static ActiveAnimation current;

	public List<EventDelegate> onFinished = new List<EventDelegate>();
	// True from Play until onFinished has run.
	public bool mNotify;

	Direction mLastDirection = Direction.Forward;
	Direction mDisableDirection = Direction.Toggle;

	public static ActiveAnimation Play(Animation anim, string clipName, Direction playDirection,
		EnableCondition enableBeforePlay, DisableCondition disableCondition)
	{
		if (!anim.gameObject.activeInHierarchy)
		{
			if (enableBeforePlay != EnableCondition.EnableThenPlay) return null;
			anim.gameObject.SetActive(true);
		}
		ActiveAnimation aa = anim.GetComponent<ActiveAnimation>() ?? anim.gameObject.AddComponent<ActiveAnimation>();
		aa.mDisableDirection = (Direction)(int)disableCondition;
		aa.onFinished.Clear();
		aa.mLastDirection = playDirection != Direction.Toggle ? playDirection
			: aa.mLastDirection == Direction.Forward ? Direction.Reverse : Direction.Forward;
		aa.mNotify = true;
		aa.enabled = true;
		anim.Play(clipName);
		return aa;
	}

	// Rewinds the clip to its start; with no frames animated, only the pending finish is kept.
	public void Reset() { }

	void Update()
	{
		enabled = false;
		if (!mNotify) return;
		mNotify = false;
		current = this;
		try { EventDelegate.Execute(onFinished); } finally { current = null; }
		if (mDisableDirection != Direction.Toggle && mLastDirection == mDisableDirection) gameObject.SetActive(false);
	}
}
