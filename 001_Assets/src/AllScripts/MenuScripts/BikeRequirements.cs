/*
 * Shows a bike's number and the unmet achievement requirements for it. Every LateUpdate it passes
 * the number label to the assigned MenuBike's SetRenderOrderTarget.
 */
using UnityEngine;

public class BikeRequirements : MonoBehaviour
{
	public UILabel lblBikeNumber;
	public Transform bikePosition;
	public UILabel lblRequirements;

	private int m_bikeNumber;
	public int bikeNumber
	{
		get 
		{
			return m_bikeNumber;
		}
		set
		{
			m_bikeNumber = value;
			// The number is shown one-based, so bikeNumber 0 displays "#1".
			lblBikeNumber.text = "#" + (m_bikeNumber + 1);
		}
	}

	[HideInInspector]
	public MenuBike bike;
	
	void LateUpdate()
	{
		if (bike != null)
		{
			bike.SetRenderOrderTarget(lblBikeNumber);
		}
	}
	
	public void ShowAchievements(Achievements.Achievement achievement)
	{
		string txt = string.Empty;
		// Only unlocked-achievement requirements whose achievement is still locked are listed, one
		// description per line. If none remain, the label is cleared.
		for (int i = 0; i < achievement.requirements.Count; ++i)
		{
			var req = achievement.requirements[i];
			if (req is Achievements.UnlockedAchievementRequirement)
			{
				var unlockedRequirement = req as Achievements.UnlockedAchievementRequirement;
				var requiredAchievement = MonoSingleton<AchievementSystem>.instance.GetAchievement(unlockedRequirement.achievementId);
				if (!requiredAchievement.unlocked)
				{
					if (txt != string.Empty)
					{
						txt += "\n";
					}
					
					txt += requiredAchievement.description;
				}
			}
		}
		lblRequirements.text = txt;
	}
}
