/*
 * Places the object at a fixed local offset and sets the animator's start flag after startDelay
 * seconds, or at once when the delay is zero.
 */
using UnityEngine;

public class OverlayAnimation : MonoBehaviour
{
	public Vector3 positionOffset = new Vector3(-1f, 1f, -5f);

	public float startDelay;

	private float delayTimer;

	private Animator animator;

	private void Start()
	{
		animator = GetComponent<Animator>();
		transform.localPosition = positionOffset;
		delayTimer = startDelay;
		if (delayTimer == 0f)
		{
			animator.SetBool("start", true);
		}
	}

	private void Update()
	{
		// A negative startDelay never sets the flag, since it is neither zero nor positive.
		if (delayTimer > 0f)
		{
			delayTimer -= Time.deltaTime;
			if (delayTimer <= 0f)
			{
				animator.SetBool("start", true);
				// Zeroing the timer ends the countdown so the flag is set only once.
				delayTimer = 0f;
			}
		}
	}
}
