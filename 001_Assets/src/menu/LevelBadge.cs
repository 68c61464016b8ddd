/*
 * Level badge showing a level number and an experience bar, with an animated fill that can run
 * across level-ups. Animate only sets a target. Update then moves level and experience toward it
 * each frame, firing onNewLevel at each level-up and onFinished at the end. The old bar keeps the
 * starting fill until the first level-up, so the gained part shows on the new bar alone.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class LevelBadge : MonoBehaviour
{
	[SerializeField]
	UILabel levelLabelBig;
	[SerializeField]
	UILabel levelLabelSmall;

	[SerializeField]
	UILabel levelTextLabel;

	float _experience;

	[SerializeField]
	UISprite oldExpBar;
	[SerializeField]
	UISprite newExpBar;
	public bool showLevelText = false;

	/// <summary>
	/// Experience is the 0 to 1 fill fraction of the current level.
	/// </summary>
	float experience
	{
		get { return _experience; }
		set
		{
			_experience = value;

			// animation is not yet started ;
			if (!filling || fillOldExp)
				oldExpBar.fillAmount = value;

			newExpBar.fillAmount = value;
		}
	}

	int _level;
	int level
	{
		get { return _level; }
		set
		{
			_level = value;
			levelLabelSmall.text = value.ToString();
			levelLabelBig.text = value.ToString();
		}
	}

	public float scale
	{
		set
		{
			gameObject.transform.localScale = new Vector3(value, value, value);
		}
	}

	public void Set(long lvl, double exp, int layer)
	{
		Set((int)lvl, (float)exp, layer);
	}

	public void Set(int lvl, float exp, int layer)
	{
		level = lvl;
		experience = exp;
		gameObject.SetLayer(layer);
	}

	public void Animate(long lvl, double exp)
	{
		Animate((int)lvl, (float)exp);
	}

	public void Animate(int lvl, float exp)
	{
		filling = true;
		fillLevel = lvl;
		fillExperience = Mathf.Clamp01(exp);

		fillOldExp = false;
	}

	bool filling = false;
	int fillLevel;
	float fillExperience;
	bool fillOldExp;

	public Action<int> onNewLevel;
	public Action onFinished;

	void Update()
	{
		levelLabelBig.gameObject.SetActive(!showLevelText);
		levelLabelSmall.gameObject.SetActive(showLevelText);
		levelTextLabel.gameObject.SetActive(showLevelText);

		if (filling)
		{
			// Speed, in fill units per second, is the remaining distance in levels clamped to
			// 0.2..2. From level 3 at 0.5 to level 5 at 0.25 the distance is 1.75, so the fill
			// starts at 1.75 per second and slows as it nears the target.
			var speed = Mathf.Clamp(Mathf.Abs((fillLevel + fillExperience) - (level + experience)), 0.2f, 2.0f);

			if (level < fillLevel)
			{
				if (experience < 1f)
				{
					experience += Time.deltaTime * speed;
				}
				else
				{
					// A full bar below the target level wraps to 0 and raises the level; from then
					// on the old bar follows the new one.
					experience = 0;
					level++;
					fillOldExp = true;
					PulseLevel();

					if (onNewLevel != null) onNewLevel(level);
				}
			}
			else if (experience < fillExperience)
			{
				experience += Time.deltaTime * speed;
			}
			else
			{
				// Reaching or passing the target fill at the target level snaps to it exactly and
				// ends the animation.
				experience = fillExperience;
				filling = false;

				if (onFinished != null) onFinished();
			}
		}

		if (pulsing)
		{
			pulseProgress += Time.deltaTime * 4f;

			if (pulseProgress >= 1)
			{
				pulseProgress = 1f;
				pulsing = false;
			}

			var t = levelLabelBig.transform;

			// |cos(pπ)| shrinks both labels to nothing halfway through and back to full size; p
			// grows 4 per second, so a pulse lasts a quarter second.
			var s = Vector3.one * Mathf.Abs(Mathf.Cos(pulseProgress * Mathf.PI));
			levelLabelSmall.transform.localScale = s;
			t.localScale = s;
		}
	}

	float pulseProgress = 0;
	bool pulsing = false;

	void PulseLevel()
	{
		pulseProgress = 0;
		pulsing = true;
	}

	[SerializeField]
	UISprite background;
	[SerializeField]
	UISprite middle;

	public void AddDepth(int offset)
	{
		levelLabelSmall.depth += offset;
		levelTextLabel.depth += offset;
		levelLabelBig.depth += offset;
		background.depth += offset;
		oldExpBar.depth += offset;
		newExpBar.depth += offset;
		middle.depth += offset;
	}
}
