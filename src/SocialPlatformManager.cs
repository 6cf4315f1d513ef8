// A plain local stand-in for a social platform service. No platform service can be had here, so the active
// platform is this local one: its user id is empty, and saves go straight into Application.persistentDataPath.

/// <summary>
/// The active social platform, whose signed-in user's id names the folder of that user's saves.
/// </summary>
public class SocialPlatformManager
{
	/// <summary>
	/// Singleton instance.
	/// </summary>
	private static readonly SocialPlatformManager activePlatform = new SocialPlatformManager();

	/// <summary>
	/// The active platform.
	/// </summary>
	public static SocialPlatformManager ActivePlatform
	{
		get { return activePlatform; }
	}

	/// <summary>
	/// The id of the signed-in user: empty, as no user signs in here.
	/// </summary>
	public string CurrentUserSocialId
	{
		get { return string.Empty; }
	}
}
