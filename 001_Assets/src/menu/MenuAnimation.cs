/*
 * Plays menu transition clips on a GameObject tree for the four push and pop directions. The
 * static PlayAnimations walks an object and its active children and starts each enabled
 * MenuAnimation's clip for that direction. Each clip waits for its own delay plus a shared delay.
 * The ActiveAnimation that ends last is returned, so a single finish callback can be attached.
 * OnDisable runs pending finish callbacks if the object is turned off mid-animation.
 */
using System;
using System.Collections;
using UnityEngine;

[RequireComponent(typeof(Animation))]
public class MenuAnimation : MonoBehaviour
{
	public AnimationClip pushInAnimation;
	public AnimationClip pushOutAnimation;
	public AnimationClip popInAnimation;
	public AnimationClip popOutAnimation;

	public bool popIsReversedPushAnimation = true;

	public bool sameInAndOutDelay = true;

	public bool reversePushIn;
	public bool reversePushOut;
	public bool reversePopIn;
	public bool reversePopOut;

	public float pushInDelay;
	public float pushOutDelay;
	public float popInDelay;
	public float popOutDelay;

	[SerializeField]
	[ObsoleteAttribute("use push/pop delay instead")]
	private float delay;

	/// <summary>
	/// A nonzero legacy delay is copied into all four direction delays only when none of them is
	/// set, then cleared so it is not applied again.
	/// </summary>
	void Awake()
	{
		animation.playAutomatically = false;

		if (pushInDelay == 0 && pushOutDelay == 0 && popInDelay == 0 && popOutDelay == 0 && delay != 0)
		{
			pushInDelay = pushOutDelay = popInDelay = popOutDelay = delay;
		}
		delay = 0;
	}

	public void SetDelays(float pushDelay, float popDelay)
	{
		pushInDelay = pushOutDelay = pushDelay;
		popInDelay = popOutDelay = popDelay;
	}

	public enum Direction
	{
		PushIn,
		PushOut,
		PopIn,
		PopOut
	}

	public static ActiveAnimation PlayAnimations(GameObject objectToAnimate, Direction dir, float delay, EventDelegate onFinished = null)
	{
		return PlayAnimations(new GameObject[] { objectToAnimate }, dir, delay, onFinished);
	}

	/// <summary>
	/// With nothing to play the callback runs at once; otherwise it is attached to the animation
	/// that finishes last.
	/// </summary>
	public static ActiveAnimation PlayAnimations(GameObject[] objectsToAnimate, Direction dir, float delay, EventDelegate onFinished = null)
	{
		float _;
		var longestAnim = PlayAnimations(objectsToAnimate, dir, delay, out _);
		if (longestAnim == null)
		{
			if (onFinished != null) onFinished.Execute();
		}
		else
		{
			longestAnim.onFinished.Add(onFinished);
		}
		return longestAnim;
	}

	public static ActiveAnimation PlayAnimations(GameObject objectToAnimate, Direction dir, float delay, out float longestAnimLength)
	{
		return PlayAnimations(new GameObject[] { objectToAnimate }, dir, delay, out longestAnimLength);
	}

	/// <summary>
	/// Lengths include the delay. An object's own animation is taken first, and a child's result
	/// replaces it only when strictly longer. With a parent at 0.5 and a child at 0.8 seconds, the
	/// child's animation and 0.8 are returned. Inactive children and their subtrees are skipped.
	/// </summary>
	public static ActiveAnimation PlayAnimations(GameObject[] objectsToAnimate, Direction dir, float delay, out float longestAnimLength)
	{
		longestAnimLength = 0;
		ActiveAnimation longestAnim = null;

		for (var i = 0; i < objectsToAnimate.Length; ++i)
		{
			var objectToAnimate = objectsToAnimate[i];
			var anim = objectToAnimate.GetComponent<MenuAnimation>();
			if (anim != null && anim.enabled)
			{
				float animLength;
				var played = anim.Play(dir, delay, out animLength);
				if (longestAnim == null || animLength > longestAnimLength)
				{
					longestAnimLength = animLength;
					longestAnim = played;
				}
			}

			var tr = objectToAnimate.transform;
			for (var j = 0; j < tr.childCount; ++j)
			{
				if (!tr.GetChild(j).gameObject.activeSelf)
					continue;

				float childLength;
				var child = PlayAnimations(tr.GetChild(j).gameObject, dir, delay, out childLength);

				if (childLength > longestAnimLength)
				{
					longestAnimLength = childLength;
					longestAnim = child;
				}
			}
		}

		return longestAnim;
	}

	public ActiveAnimation Play(Direction dir, float startDelay, out float animLength)
	{
		AnimationClip clip = null;
		var reverse = false;
		float delay = 0f;

		switch (dir)
		{
			case Direction.PushIn:
				clip = pushInAnimation;
				reverse = reversePushIn;
				delay = pushInDelay;
				break;
			case Direction.PushOut:
				clip = pushOutAnimation;
				reverse = reversePushOut;
				delay = pushOutDelay;
				break;
			case Direction.PopIn:
				clip = popInAnimation;
				reverse = reversePopIn;
				delay = popInDelay;
				break;
			case Direction.PopOut:
				clip = popOutAnimation;
				reverse = reversePopOut;
				delay = popOutDelay;
				break;
		}

		AddClip(clip);
		var playDir = reverse ? AnimationOrTween.Direction.Reverse : AnimationOrTween.Direction.Forward;
		// A combined delay of exactly zero becomes 0.0001. Any non-negative delay disables the
		// ActiveAnimation and lets PlayLater enable it, while a negative one leaves it playing at
		// once.
		var animDelay = startDelay + delay;
		if (animDelay == 0)
			animDelay = 0.0001f;

		var dest = ActiveAnimation.Play(gameObject.animation, clip.name, playDir, AnimationOrTween.EnableCondition.EnableThenPlay, AnimationOrTween.DisableCondition.DoNotDisable);
		dest.Reset();

		if (animDelay >= 0)
		{
			dest.enabled = false;
			StartCoroutine(PlayLater(dest, animDelay));
		}

		// Reported length is total delay plus clip length, e.g. 0.3 seconds of delay and a 1
		// second clip give 1.3.
		animLength = animDelay + clip.length;
		return dest;
	}

	//start the animation after the specified delay using real time
	private IEnumerator PlayLater(ActiveAnimation anim, float animDelay)
	{
		// Time.realtimeSinceStartup ignores Time.timeScale, so the wait still ends while the game
		// is paused; the loop yields once per frame until the delay has passed.
		var starttime = Time.realtimeSinceStartup;
		var wait = new YieldInstruction();
		while (Time.realtimeSinceStartup - starttime < animDelay)
		{
			yield return wait;
		}

		anim.enabled = true;
	}

	void AddClip(AnimationClip clip)
	{
		var animation = this.animation;
		// Each clip is registered under its own name only once; Play then finds it by that name.
		if (clip != null && animation.GetClip(clip.name) == null)
		{
			animation.AddClip(clip, clip.name);
			animation.enabled = true;
		}
	}

	[System.Diagnostics.Conditional("UNITY_EDITOR")]
	public void AnimationsUpdated()
	{
		AddClip(pushInAnimation);
		AddClip(pushOutAnimation);
		AddClip(popInAnimation);
		AddClip(popOutAnimation);
	}

	void OnDisable()
	{
		if (SceneLoader.isLoading)
			return;
		var anim = gameObject.GetComponent<ActiveAnimation>();
		// Pending finish callbacks are copied out and cleared before running, so callbacks that
		// register new ones don't alter the list being walked. Nothing is done during scene loads.
		if (anim != null && anim.mNotify && anim.onFinished.Count > 0)
		{
			Debug.LogError("MenuAnimation '" + gameObject.name + "' was disabled before it was finished.");
			anim.mNotify = false;
			var list = new System.Collections.Generic.List<EventDelegate>(anim.onFinished);
			anim.onFinished.Clear();
			for (var i = 0; i < list.Count; ++i)
			{
				list[i].Execute();
			}
		}
	}

	/// <summary>
	/// Recurses through every child, active or not.
	/// </summary>
	public static void EnableAnimationsInChildren(Transform transform, bool enable)
	{
		var anim = transform.GetComponent<MenuAnimation>();
		if (anim != null)
			anim.enabled = enable;
		for (var i = 0; i < transform.childCount; ++i)
		{
			var child = transform.GetChild(i);
			EnableAnimationsInChildren(child, enable);
		}
	}
}
