using System.Collections.Generic;

/// <summary>
/// The achievements' types; AchievementSystem holds them.
/// </summary>
public class Achievements
{
	/// <summary>How an unlock is shown to the player.</summary>
	public enum DisplayMode
	{
		None
	}

	/// <summary>How a persisting variable's local and server values combine.</summary>
	public enum MergeOperator
	{
		Max
	}

	public abstract class Requirement
	{
		public abstract bool isFulfilled { get; }
	}

	/// <summary>Another achievement must be unlocked first.</summary>
	public class UnlockedAchievementRequirement : Requirement
	{
		public string achievementId;

		public override bool isFulfilled
		{
			get { return MonoSingleton<AchievementSystem>.instance.GetAchievement(achievementId).unlocked; }
		}
	}

	public class Achievement
	{
		public string id;
		public string description;
		public bool unlocked;
		public List<Requirement> requirements = new List<Requirement>();

		public void Unlock(DisplayMode displayMode)
		{
			if (unlocked)
			{
				return;
			}
			unlocked = true;
			MonoSingleton<AchievementSystem>.instance.UnlockFulfilled();
			MonoSingleton<AchievementSystem>.instance.Save();
		}
	}
}
