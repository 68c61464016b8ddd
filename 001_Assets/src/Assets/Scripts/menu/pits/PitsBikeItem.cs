/*
 * One bike level in the pits menu. Setting bikeNumber updates the item's id and its level label.
 * SetupStats turns on the stat dots, and LateUpdate keeps the bike model's render order tied to
 * the label. SetAchievements rebuilds a column of cup widgets under a fresh container, one cup for
 * each unlocked-achievement requirement, and may unlock the parent achievement first. The equip
 * and buy clicks pass the bike number to the shared pits object, and equip also saves it to the
 * player's profile.
 */
using System.Collections.Generic;
using UnityEngine;

public class PitsBikeItem : PitsItem
{
	public UILabel label;
	public UIButton equipButton;

	public UIButton buyButton;
	public UILabel buyButtonLabel;

	public UISprite equipped;

	public Transform bikePosition;

	public PitsItemCup templateCup;
	public MenuBike bike;

	public List<UISprite> speedDots;
	public List<UISprite> accelerationDots;

	[SerializeField]
	private UISprite stopSign;

	/// <summary>
	/// Holds the cups built by the last SetAchievements call. It is null until the first call, and
	/// each later call destroys it and builds a new one.
	/// </summary>
	private GameObject requirements;

	/// <summary>
	/// Assigning this public field directly skips the id and label updates done by the bikeNumber
	/// setter.
	/// </summary>
	public int m_bikeNumber;

	/// <summary>
	/// Zero-based: setting 2 gives the id "bike2" and the label "LEVEL" text followed by 3.
	/// </summary>
	public int bikeNumber
	{
		get
		{
			return this.m_bikeNumber;
		}
		set
		{
			this.m_bikeNumber = value;

			this.id = "bike" + this.bikeNumber;

			this.label.text = Language.Get("LEVEL") + (this.m_bikeNumber + 1);
		}
	}

	public void ShowStopSign(bool show)
	{
		this.stopSign.gameObject.SetActive(show);
	}

	public bool isPurchaseAllowed
	{
		get { return !this.stopSign.gameObject.activeSelf; }
	}

	void LateUpdate()
	{
		// Runs every frame after the Update calls, so the bike's render order follows the label
		// even if the label's order changed during that frame.
		if (this.bike != null)
		{
			this.bike.SetRenderOrderTarget(this.label);
		}
	}

	/// <summary>
	/// Dot i is lit only when i is less than the value. For example, speed 3 with five dots lights
	/// dots 0 to 2 and hides dots 3 and 4. A value of zero or less hides all dots, and a value
	/// above the count lights all of them.
	/// </summary>
	public void SetupStats(int speed, int acceleration)
	{
		for (int i = 0; i < this.speedDots.Count; i++)
			this.speedDots[i].enabled = i < speed;
		for (int i = 0; i < this.accelerationDots.Count; i++)
			this.accelerationDots[i].enabled = i < acceleration;
	}

	public void SetAchievements(Achievements.Achievement achievement)
	{
		AchievementSystem achievementSystem = AchievementSystem.instance;
		Divisions divisions = Divisions.instance;

		// With no achievement or no requirements, the template cup and any earlier cup container
		// are hidden rather than rebuilt.
		if (achievement == null || achievement.requirements.Count < 1)
		{
			// Legacy: For the initial bike style.
			this.templateCup.gameObject.SetActive(false);
			if (this.requirements != null)
				this.requirements.SetActive(false);
		}
		else
		{
			// The template cup becomes a child of the container when it is reused as cup 0. It is
			// moved back under this item before Destroy so that it survives. It is reactivated
			// because the no-requirements branch may have hidden it.
			if (this.requirements != null)
			{
				// Renew the requirement: the cups are made again as the achievements are now.
				this.templateCup.gameObject.SetActive(true);
				this.templateCup.transform.parent = this.transform;
				Destroy(this.requirements);
			}

			// Ensure that we have the cup unlocked if the achievement is to be unlocked.
			if (!achievement.unlocked)
			{
				// AND over every requirement; the list is non-empty here. The unlock uses
				// DisplayMode.None, so the cups below already show the achievement as unlocked.
				bool shouldBeUnlocked = true;
				foreach (Achievements.Requirement requirement in achievement.requirements)
				{
					shouldBeUnlocked &= requirement.isFulfilled;
				}
				if (shouldBeUnlocked)
				{
					achievement.Unlock(Achievements.DisplayMode.None);
				}
			}

			this.requirements = new GameObject();
			this.requirements.transform.parent = this.transform;

			// Only requirements of type UnlockedAchievementRequirement whose achievement is found
			// produce a cup. Every requirement still uses up its index i, which sets both the slot
			// position and whether the template is reused.
			for (int i = 0; i < achievement.requirements.Count; ++i)
			{
				Achievements.Requirement requirement = achievement.requirements[i];

				if (requirement is Achievements.UnlockedAchievementRequirement)
				{
					Achievements.UnlockedAchievementRequirement requiredAchievement = requirement as Achievements.UnlockedAchievementRequirement;
					Achievements.Achievement subAchievement = achievementSystem.GetAchievement(requiredAchievement.achievementId);

					if (subAchievement != null)
					{
						PitsItemCup cup = this.templateCup;

						// Slot 0 reuses the template itself, and every later slot gets a clone
						// that keeps the template's name.
						if (i != 0)
						{
							cup = GameObjectTools.Instantiate<PitsItemCup>(this.templateCup.gameObject);
							cup.name = this.templateCup.name;
						}

						cup.transform.parent = this.requirements.transform;
						// Each cup sits 35 units below the template's world position; for example,
						// i = 2 gives y minus 70. Assigning a Vector2 to position sets z to 0.
						Vector2 pos = this.templateCup.transform.position;
						pos.y -= i * 35;
						cup.transform.position = pos;

						UILabel label = cup.GetComponentInChildren<UILabel>();
						string labelText = subAchievement.description;

						// For the ids in this chain, the text always comes from Language.Get using
						// the id as the key, whether or not the achievement is unlocked.
						if (subAchievement.id == "race_against_1_country_leaderboard_players")
						{
							labelText = string.Format(Language.Get("race_against_1_country_leaderboard_players"));
						}
						else if (subAchievement.id == "career_rocket_mission_1")
						{
							labelText = string.Format(Language.Get("career_rocket_mission_1"));
						}
						else if (subAchievement.id == "race_against_1_jam_players")
						{
							labelText = string.Format(Language.Get("race_against_1_jam_players"));
						}
						else if (subAchievement.id == "career_mission_2")
						{
							labelText = string.Format(Language.Get("career_mission_2"));
						}
						else if (subAchievement.id == "career_mission_3")
						{
							labelText = string.Format(Language.Get("career_mission_3"));
						}
						else if (subAchievement.id == "career_mission_4")
						{
							labelText = string.Format(Language.Get("career_mission_4"));
						}
						else if (subAchievement.id == "career_rocket_mission_2")
						{
							labelText = string.Format(Language.Get("career_rocket_mission_2"));
						}
						else
						{
							// For other ids, the description stays as it is. While the achievement
							// is locked, the ids below instead get localized text with a progress
							// suffix shown only below the target. For example, 250 social attempts
							// gives "… (250/1000)", and 1000 or more gives no suffix.
							if (!subAchievement.unlocked)
							{
								if (subAchievement.id == "social_1000_attempts")
								{
									int achievedPortion = achievementSystem.GetVariable<int>("social_attempts", 0);
									labelText = string.Format(
											Language.Get("social_1000_attempts")
											+ (achievedPortion < 1000 ? " ({0}/1000)" : string.Empty),
											achievedPortion);
								}
								else if (subAchievement.id == "jam_win_against_3_players_today")
								{
									int achievedPortion = achievementSystem.GetVariable<int>("jam_race_wins_today", 0);
									labelText = string.Format(
											Language.Get("jam_win_against_3_players_today")
											+ (achievedPortion < 3 ? " ({0}/3)" : string.Empty),
											achievedPortion);
								}
								else if (subAchievement.id == "jam_race_3_days_consecutively")
								{
									int achievedPortion = achievementSystem.GetVariable<int>("jam_races_consecutive_days", 0);
									labelText = string.Format(
											Language.Get("jam_race_3_days_consecutively")
											+ (achievedPortion < 3 ? " ({0}/3)" : string.Empty),
											achievedPortion);
								}
								else if (subAchievement.id == "jam_win_3_rounds_consecutively")
								{
									int achievedPortion = achievementSystem.GetVariable<int>("jam_races_won_consecutive_jam_rounds", 0);
									labelText = string.Format(
											Language.Get("jam_win_3_rounds_consecutively")
											+ (achievedPortion < 3 ? " ({0}/3)" : string.Empty),
											achievedPortion);
								}
								else if (subAchievement.id == "career_beat_4_tracks")
								{
									int tracksCompleted, acesWon;
									// CountCompletedTracks gives both counts. The track ids
									// compare tracksCompleted and the ace ids compare acesWon.
									divisions.CountCompletedTracks(out tracksCompleted, out acesWon);
									labelText = string.Format(
											Language.Get("career_beat_4_tracks")
											+ (tracksCompleted < 4 ? " ({0}/4)" : string.Empty),
											tracksCompleted);
								}
								else if (subAchievement.id == "career_beat_9_tracks")
								{
									int tracksCompleted, acesWon;
									divisions.CountCompletedTracks(out tracksCompleted, out acesWon);
									labelText = string.Format(
											Language.Get("career_beat_9_tracks")
											+ (tracksCompleted < 9 ? " ({0}/9)" : string.Empty),
											tracksCompleted);
								}
								else if (subAchievement.id == "career_beat_4_aces")
								{
									int tracksCompleted, acesWon;
									divisions.CountCompletedTracks(out tracksCompleted, out acesWon);
									labelText = string.Format(
											Language.Get("career_beat_4_aces")
											+ (acesWon < 4 ? " ({0}/4)" : string.Empty),
											acesWon);
								}
								else if (subAchievement.id == "career_beat_18_tracks")
								{
									int tracksCompleted, acesWon;
									divisions.CountCompletedTracks(out tracksCompleted, out acesWon);
									labelText = string.Format(
											Language.Get("career_beat_18_tracks")
											+ (tracksCompleted < 18 ? " ({0}/18)" : string.Empty),
											tracksCompleted);
								}
								else if (subAchievement.id == "career_beat_21_aces")
								{
									int tracksCompleted, acesWon;
									divisions.CountCompletedTracks(out tracksCompleted, out acesWon);
									labelText = string.Format(
											Language.Get("career_beat_21_aces")
											+ (acesWon < 21 ? " ({0}/21)" : string.Empty),
											acesWon);
								}
								else if (subAchievement.id == "career_beat_36_tracks")
								{
									int tracksCompleted, acesWon;
									divisions.CountCompletedTracks(out tracksCompleted, out acesWon);
									labelText = string.Format(
											Language.Get("career_beat_36_tracks")
											+ (tracksCompleted < 36 ? " ({0}/36)" : string.Empty),
											tracksCompleted);
								}
								else if (subAchievement.id == "career_beat_32_aces")
								{
									int tracksCompleted, acesWon;
									divisions.CountCompletedTracks(out tracksCompleted, out acesWon);
									labelText = string.Format(
											Language.Get("career_beat_32_aces")
											+ (acesWon < 32 ? " ({0}/32)" : string.Empty),
											acesWon);
								}
							}
						}

						label.text = labelText;

						// Exactly one of the two sprites shows, depending on whether the
						// achievement is unlocked.
						cup.cupEnabled.gameObject.SetActive(subAchievement.unlocked);
						cup.cupDisabled.gameObject.SetActive(!subAchievement.unlocked);
					}
					else
					{
						// No cup is placed for a missing achievement, and its slot stays empty.
						Debug.LogWarning("Failed to load achievement: " + requiredAchievement.achievementId);
					}
				}
			}
		}
	}

	public void OnClickEquip()
	{
		PublicProfile selfProfile = PublicProfile.GetMe();

		// The profile is changed and saved before pits is told, so pits sees the new bike class
		// already stored.
		selfProfile.bikeClass = this.m_bikeNumber;
		selfProfile.UpdateModificationDateAndSave();

		pits.OnClickEquip(this.m_bikeNumber);
	}

	public void OnClickBuy()
	{
		pits.OnClickBuy(this.bikeNumber);
	}
}
