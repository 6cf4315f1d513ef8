using System.Collections.Generic;

/// <summary>
/// The game's achievements. The unlocked ones are kept for the life of the program, like a platform's record, and
/// GameProgress saves and loads them with the progress.
/// </summary>
public class Achievements
{
	/// <summary>
	/// Achievement ids: 0 to 14 are the first batch, 15 to 19 the second, which came with the stats.
	/// </summary>
	public enum AchievementID
	{
		HighFive = 0,
		Got99 = 1,
		Hoarder = 2,
		Shiny = 3,
		ChestMaster = 4,
		Check = 5,
		ColdHeart = 6,
		FreshAir = 7,
		Sprinter = 15,
		Deaths = 16,
		Shots = 17,
		Pacifist = 18,
		Medals = 19
	}

	/// <summary>
	/// The unlocked achievements.
	/// </summary>
	private static readonly HashSet<AchievementID> unlocked = new HashSet<AchievementID>();

	/// <summary>
	/// Singleton instance.
	/// </summary>
	private static readonly Achievements instance = new Achievements();

	/// <summary>
	/// The singleton instance.
	/// </summary>
	public static Achievements Instance
	{
		get { return instance; }
	}

	/// <summary>
	/// Unlocks an achievement.
	/// </summary>
	public void UnlockAchievement(AchievementID id)
	{
		unlocked.Add(id);
	}

	/// <summary>
	/// Whether an achievement is unlocked.
	/// </summary>
	public bool IsAchievementUnlocked(AchievementID id)
	{
		return unlocked.Contains(id);
	}
}
